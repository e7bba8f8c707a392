// Stand-in for the municipality's eSiat web service (Gardevia): an HttpListener on
// http://127.0.0.1:<port>/wsgarrovik/eSiat.asmx answering the two SOAP 1.1 calls that the plug-in makes,
// RecepcionarLoteRps and RecepcionarConsultaNotaCancelada. The notes it issues are kept in memory while it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace eSiat
{
    internal class Nota
    {
        public string Rps;
        public string CodVer;
        public string Chave;
        public bool Cancelada;
    }

    public static class Servico
    {
        // the notes of each cadastro (tsCodCadBic); note n stands at n - 1
        private static readonly Dictionary<string, List<Nota>> cadastros = new Dictionary<string, List<Nota>>();

        public static void Main(string[] args)
        {
            Inicia(int.Parse(args[0]));
            Console.WriteLine("eSiat em http://127.0.0.1:" + args[0] + "/wsgarrovik/eSiat.asmx");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Inicia(int porta)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + porta + "/wsgarrovik/");
            listener.Start();
            new Thread(() => { while (listener.IsListening) Atende(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private static void Atende(HttpListenerContext contexto)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", tempuri = "http://tempuri.org/";
            XElement chamada = XDocument.Load(contexto.Request.InputStream).Root.Element(soap + "Body").Elements().First();
            string operacao = chamada.Name.LocalName;
            XElement arquivo = XElement.Parse((string)chamada.Element(tempuri + "pArquivoXML"));
            XElement resultado;
            lock (cadastros)
            {
                if (operacao == "RecepcionarLoteRps")
                    resultado = RecepcionarLoteRps(arquivo.Element("tcLoteRps"));
                else if (operacao == "RecepcionarConsultaNotaCancelada")
                    resultado = RecepcionarConsultaNotaCancelada(arquivo.Element("tcLoteCancelamento"));
                else
                    resultado = Falha("Operação " + operacao + " não atendida");
            }
            XElement resposta = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement(tempuri + (operacao + "Response"), new XElement(tempuri + (operacao + "Result"), resultado.ToString()))));
            byte[] dados = Encoding.UTF8.GetBytes(resposta.ToString(SaveOptions.DisableFormatting));
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.OutputStream.Write(dados, 0, dados.Length);
            contexto.Response.Close();
        }

        private static XElement Retorno(string flag, params object[] conteudo)
        {
            return new XElement("NewDataSet", new XElement("tcRetorno", new XElement("tsFlgEtt", flag), conteudo));
        }

        private static XElement Falha(string motivo)
        {
            return Retorno("F", new XElement("tsDesOco", motivo));
        }

        private static XElement RecepcionarLoteRps(XElement lote)
        {
            string chave = (string)lote.Element("tsChvAcs"), cadastro = (string)lote.Element("tsCodCadBic");
            if (string.IsNullOrEmpty(chave)) return Falha("Chave de acesso (tsChvAcs) não informada");
            if (string.IsNullOrEmpty(cadastro)) return Falha("Cadastro (tsCodCadBic) não informado");

            List<Nota> notas;
            if (!cadastros.TryGetValue(cadastro, out notas)) notas = new List<Nota>();
            List<Nota> novas = new List<Nota>();
            foreach (XElement rps in lote.Descendants("tcInfRps"))
            {
                string numero = (string)rps.Element("tsNumRps"), codVer = (string)rps.Element("tsCodVer");
                if (string.IsNullOrEmpty(numero) || string.IsNullOrEmpty(codVer)) return Falha("RPS sem número (tsNumRps) ou código de verificação (tsCodVer)");
                if (notas.Concat(novas).Any(n => n.Rps == numero)) return Falha("RPS " + numero + " já convertido em nota no cadastro " + cadastro);
                novas.Add(new Nota { Rps = numero, CodVer = codVer, Chave = chave });
            }
            notas.AddRange(novas);
            cadastros[cadastro] = notas;
            return Retorno("V", novas.Select(n => new XElement("tcNota",
                new XElement("tsNumNot", notas.IndexOf(n) + 1), new XElement("tsNumRps", n.Rps), new XElement("tsCodVer", n.CodVer))));
        }

        private static XElement RecepcionarConsultaNotaCancelada(XElement lote)
        {
            string cadastro = (string)lote.Element("tsCodCadBic") ?? "";
            XElement pedido = lote.Element("tcNotCan").Element("tcInfNotCan");
            string numero = (string)pedido.Element("tsNumNot");
            List<Nota> notas;
            int n;
            if (!cadastros.TryGetValue(cadastro, out notas) || !int.TryParse(numero, out n) || n < 1 || n > notas.Count)
                return Falha("Nota " + numero + " não encontrada no cadastro " + cadastro);

            Nota nota = notas[n - 1];
            if ((string)pedido.Element("tsCodVer") != nota.CodVer) return Falha("Código de verificação (tsCodVer) não confere com o da nota " + numero);
            if ((string)lote.Element("tsChvAcs") != nota.Chave) return Falha("Chave de acesso (tsChvAcs) não confere com a da nota " + numero);
            if (nota.Cancelada) return Falha("Nota " + numero + " já cancelada");
            nota.Cancelada = true;
            return Retorno("V", new XElement("tsNumNot", numero));
        }
    }
}
