// Stand-in for the NFS-e integrator's nfsetipos library: the ABRASF 2.0 messages and the integrator's Beltaro* envelopes,
// with only the members that the plug-in reads, as public fields that XmlSerializer loads from an envelope file.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    public class BeltaroEnviarLoteRpsEnvio
    {
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        public tcComplementoLote ComplementoLote;
        [XmlElement("ComplementoRps")] public tcComplementoRps[] ComplementoRps;
        [XmlElement("ComplementoServicos")] public tcComplementoServico[] ComplementoServicos;
        public tcCredenciais Credenciais;
    }

    public class BeltaroConsultarLoteRpsEnvio
    {
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class BeltaroConsultarNfseEnvio
    {
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    public class BeltaroCancelarNfseEnvio
    {
        public CancelarNfseEnvio CancelarNfseEnvio;
        public tcCredenciais Credenciais;
    }

    public class tcComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
    }

    public class tcComplementoRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string InscricaoEstadualTomador;
        public string NomeMunicipioTomador;
        public string Observacao;
    }

    public class tcComplementoServico
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcDadosServico Servico;
        public decimal Quantidade;
        public decimal ValorUnitario;
    }

    public class tcCredenciais
    {
        public string Usuario;
    }

    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int QuantidadeRps;
        [XmlArrayItem("Rps")] public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public tcDadosServico Servico;
        public tcDadosTomador Tomador;
        public int OptanteSimplesNacional;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissao;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public int Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public int IssRetido;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        public decimal ValorPis;
        public decimal ValorCofins;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal OutrasRetencoes;
        public decimal Aliquota;
        public decimal DescontoIncondicionado;
        public decimal DescontoCondicionado;
    }

    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
    }

    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(string)), XmlElement("Cpf", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore] public ItemChoiceType ItemElementName;
    }

    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class ConsultarLoteRpsEnvio
    {
        public string Protocolo;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }
}
