using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;
using Xunit;

// the plug-in works in the process's working folder: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginGardeviaTests : IDisposable
{
    /// <summary>
    /// Example files are read from the build output, not from the working folder, so a test can
    /// delete its working copy and restore it from here.
    /// </summary>
    private static readonly string exemplo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example");
    private static readonly string url = IniciaEsiat();
    /// <summary>
    /// xUnit builds a new instance for each test, so the first test gets IM1, the next IM2, and so
    /// on.
    /// </summary>
    private static int cadastros;

    private readonly IPluginSolucao plugin = new plugins.plugin_gardevia13();
    private readonly string pastaAnterior = Directory.GetCurrentDirectory();
    private readonly string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    // each test issues its notes under a cadastro of its own in the stand-in
    private readonly string inscricao = "IM" + (++cadastros);

    /// <summary>
    /// The files that these tests delete and write are named relative to the working directory, so
    /// the folder is filled before the switch.
    /// </summary>
    public PluginGardeviaTests()
    {
        Directory.CreateDirectory(Path.Combine(pasta, "lotes"));
        foreach (string arquivo in new[] { "11222333000181.AIDF", "11222333000181.chave" })
            File.Copy(Path.Combine(exemplo, arquivo), Path.Combine(pasta, arquivo));
        Directory.SetCurrentDirectory(pasta);
    }

    public void Dispose()
    {
        // Switching back first keeps the temporary folder from being the working directory while
        // it is deleted.
        Directory.SetCurrentDirectory(pastaAnterior);
        Directory.Delete(pasta, true);
    }

    private static string IniciaEsiat()
    {
        TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
        livre.Stop();
        eSiat.Servico.Inicia(porta);
        return "http://127.0.0.1:" + porta + "/wsgarrovik/eSiat.asmx";
    }

    private static T Carrega<T>(string arquivo)
    {
        using (StreamReader leitor = new StreamReader(Path.Combine(exemplo, arquivo)))
            return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
    }

    /// <summary>
    /// Only the first RPS of enviar.xml is renumbered, so Envia("9") sends RPS 9 while its
    /// complements keep the numbers they have in the file.
    /// </summary>
    private string Envia(string rps = "1")
    {
        BeltaroEnviarLoteRpsEnvio envio = Carrega<BeltaroEnviarLoteRpsEnvio>("enviar.xml");
        envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal = inscricao;
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = rps;
        string resposta = "";
        plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta);
        return resposta;
    }

    private string ConsultaLote(string protocolo)
    {
        BeltaroConsultarLoteRpsEnvio envio = Carrega<BeltaroConsultarLoteRpsEnvio>("consultarlote.xml");
        // Protocols name files under lotes, so only a protocol from an earlier Envia in the same
        // test is found.
        envio.ConsultarLoteRpsEnvio.Protocolo = protocolo;
        string resposta = "";
        plugin.BeltaroConsultarLoteRps(envio, url, null, ref resposta);
        return resposta;
    }

    private string Cancela()
    {
        BeltaroCancelarNfseEnvio envio = Carrega<BeltaroCancelarNfseEnvio>("cancelar.xml");
        envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = inscricao;
        string resposta = "";
        plugin.BeltaroCancelarNfse(envio, url, null, ref resposta);
        return resposta;
    }

    [Fact]
    public void VersaoERetornaURLs()
    {
        string versao = "", producao = "", homologacao = "";
        plugin.Versao(ref versao);
        plugin.RetornaURLs(ref producao, ref homologacao);
        Assert.Equal("4", versao);
        Assert.EndsWith("/wsgarrovik/eSiat.asmx?WSDL", producao);
        Assert.Equal("Não possui", homologacao);
    }

    [Fact]
    public void EnviarLoteRpsRespondeProtocolo()
    {
        // The protocol is the CNPJ, then ".rps", then the RPS number: CNPJ 11222333000181 with RPS
        // 1 gives 11222333000181.rps1.
        Assert.Contains("<Protocolo>11222333000181.rps1</Protocolo>", Envia());
    }

    [Fact]
    public void EnviarLoteRpsComDoisRpsLevaOsComplementosDeCadaUm()
    {
        // Two separate loads, so changing the second copy leaves the first RPS and its complements
        // as they are in the file.
        BeltaroEnviarLoteRpsEnvio envio = Carrega<BeltaroEnviarLoteRpsEnvio>("enviar.xml"), segundo = Carrega<BeltaroEnviarLoteRpsEnvio>("enviar.xml");
        // The RPS and both complements of the copy get number 2, so the complements still match
        // the RPS they came with.
        foreach (tcIdentificacaoRps ident in new[] { segundo.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps, segundo.ComplementoRps[0].IdentificacaoRps, segundo.ComplementoServicos[0].IdentificacaoRps })
            ident.Numero = "2";
        segundo.ComplementoRps[0].InscricaoEstadualTomador = "IE-DOIS";
        envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal = inscricao;
        envio.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps = 2;
        envio.EnviarLoteRpsEnvio.LoteRps.ListaRps = new[] { envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0], segundo.EnviarLoteRpsEnvio.LoteRps.ListaRps[0] };
        envio.ComplementoRps = new[] { envio.ComplementoRps[0], segundo.ComplementoRps[0] };
        envio.ComplementoServicos = new[] { envio.ComplementoServicos[0], segundo.ComplementoServicos[0] };

        // the lote as converted for eSiat is in the plug-in's log
        TextWriter erro = Console.Error;
        // The stub Log writes to Console.Error, so redirecting it captures the plug-in's log,
        // including the converted lote.
        StringWriter log = new StringWriter();
        Console.SetError(log);
        string resposta = "";
        try { plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta); }
        finally { Console.SetError(erro); }
        string texto = log.ToString();
        // The converted XML lies between the "ENVIO convertido" and "ENVIO assinado" markers. The
        // search for "<?xml" starts at the first marker to skip any earlier XML in the log.
        int inicio = texto.IndexOf("<?xml", texto.IndexOf("ENVIO convertido"));
        XElement rps2 = XDocument.Parse(texto.Substring(inicio, texto.IndexOf("ENVIO assinado") - inicio)).Descendants("tcInfRps").ElementAt(1);
        Assert.Equal("IE-DOIS", (string)rps2.Element("tsInsEstTmd"));
        // The second RPS carries its own complement's state registration and a single service
        // item, numbered 1.
        Assert.Equal(new[] { "1" }, rps2.Descendants("tsSeqItem").Select(seq => (string)seq));
    }

    [Fact]
    public void ConsultarLoteRpsTrazANota()
    {
        Envia();
        string resposta = ConsultaLote("11222333000181.rps1");
        Assert.Contains("<Situacao>4</Situacao>", resposta);
        Assert.Contains("<Numero>1</Numero><CodigoVerificacao>08K3J7Q2M1</CodigoVerificacao>", resposta);
    }

    [Fact]
    public void ConsultarNfseRpsTrazANota()
    {
        Envia();
        string resposta = "";
        plugin.BeltaroConsultarNfseRps(Carrega<BeltaroConsultarNfseRpsEnvio>("consultarrps.xml"), url, null, ref resposta);
        Assert.Contains("<ConsultarNfseRpsResposta", resposta);
        Assert.Contains("<Numero>1</Numero><CodigoVerificacao>08K3J7Q2M1</CodigoVerificacao>", resposta);
    }

    [Fact]
    public void ConsultarNfseFaixaTrazANota()
    {
        Envia();
        string resposta = "";
        plugin.BeltaroConsultarNfse(Carrega<BeltaroConsultarNfseEnvio>("consultarfaixa.xml"), url, null, ref resposta);
        Assert.Contains("<ConsultarNfseFaixaResposta", resposta);
        Assert.Contains("<Numero>1</Numero><CodigoVerificacao>08K3J7Q2M1</CodigoVerificacao>", resposta);
    }

    [Fact]
    public void CancelarNfseUmaVez()
    {
        Envia();
        Assert.Contains("<RetCancelamento>", Cancela());
        string repetido = Cancela();
        Assert.DoesNotContain("<RetCancelamento>", repetido);
        Assert.Contains("Nota 1 já cancelada", repetido);
    }

    [Fact]
    public void EnviarLoteRpsConfereOAIDF()
    {
        File.Delete("11222333000181.AIDF");
        Assert.Contains("Nenhum arquivo (11222333000181.AIDF)", Envia());
        // The AIDF is restored before the second call, so that call reaches the sequence check
        // instead of failing again on the missing file.
        File.Copy(Path.Combine(exemplo, "11222333000181.AIDF"), "11222333000181.AIDF");
        // The RPS number is padded to ten digits. 9 exceeds 3, the last sequence in the example
        // AIDF.
        Assert.Contains("O RPS 0000000009, é maior que a úlitma sequência de RPS ( 0000000003 )", Envia("9"));
    }

    [Fact]
    public void LoteRecusadoSemChaveFicaNaSituacao3()
    {
        File.Delete("11222333000181.chave");
        // A protocol still comes back. The refusal only shows when the lote is consulted.
        Assert.Contains("<Protocolo>11222333000181.rps1</Protocolo>", Envia());
        string resposta = ConsultaLote("11222333000181.rps1");
        Assert.Contains("<Situacao>3</Situacao>", resposta);
        Assert.Contains("Chave de acesso (tsChvAcs) não informada", resposta);
    }

    [Fact]
    public void ConsultarLoteRpsSemOArquivoDoProtocolo()
    {
        Assert.Contains("Arquivo 11222333000181.rps7 não encontrado na pasta lotes!", ConsultaLote("11222333000181.rps7"));
    }

    [Theory]
    [InlineData(3148004, "IM-PATOS", "1")]
    [InlineData(3104007, "usuario", "4")]
    [InlineData(3143104, "usuario", "1")]
    public void ConverteCancelarNfseEnvioPorMunicipio(int municipio, string cadastro, string versaoArquivo)
    {
        // The file name is the CNPJ 11222333000181 followed by note number 1, and its line holds
        // the key and the verification code separated by "|".
        File.WriteAllText(Path.Combine("lotes", "112223330001811"), "CHAVE|CODIGO\n");
        BeltaroCancelarNfseEnvio envio = Carrega<BeltaroCancelarNfseEnvio>("cancelar.xml");
        envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = municipio;
        envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = "IM-PATOS";
        envio.Credenciais = new tcCredenciais { Usuario = "usuario" };
        nfse_gardevia_enviarCancelamento.tcLoteCancelamento lote = new plugins.plugin_gardevia13().ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio, envio).Items[0];
        // Per the cases: 3148004 takes tsCodCadBic from InscricaoMunicipal with file version 1,
        // 3104007 takes it from Credenciais.Usuario with version 4, and 3143104 takes it from
        // Usuario with version 1.
        Assert.Equal(cadastro, lote.tsCodCadBic);
        Assert.Equal(versaoArquivo, lote.tsVrsArq);
        Assert.Equal("CHAVE", lote.tsChvAcs);
        Assert.Equal("1", lote.tcNotCan[0].tsNumNot);
        Assert.Equal("CODIGO", lote.tcNotCan[0].tsCodVer);
    }
}
