// The NFS-e integrator's part, played by this example: it loads an envelope, creates the plug-in and calls it
// through nfsecomum.IPluginSolucao, in this working folder (lotes/, <cnpj>.AIDF, <cnpj>.chave).
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace integrador
{
    /// <summary>
    /// A command-line driver: Main checks the arguments, creates the plug-in, makes sure a lotes
    /// folder exists, and then takes one of two paths. For versao it reports the plug-in's version
    /// with its production and homologation URLs. For any other operation it deserializes the
    /// envelope file named by the second argument into that operation's request type and passes it,
    /// with the URL, to the matching plug-in call. Every successful branch leaves its text in
    /// resposta, which is printed at the end.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Reads the whole file as XML into T. The reader is closed even if deserialization throws.
        /// A missing file or bad XML ends Main with that exception.
        /// </summary>
        private static T Carrega<T>(string arquivo)
        {
            using (StreamReader leitor = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        public static int Main(string[] args)
        {
            // Passes exactly three arguments or the lone word versao, so "versao a b" also reaches
            // the version branch.
            if (args.Length != 3 && !(args.Length == 1 && args[0] == "versao"))
            {
                Console.Error.WriteLine("uso: integrador versao | integrador <enviar|consultarlote|consultarrps|consultarfaixa|cancelar> <envelope.xml> <url>");
                // Exit code 2 marks wrong usage or an unknown operation; 0 marks success.
                return 2;
            }
            IPluginSolucao plugin = new plugins.plugin_gardevia13();
            // Runs before every operation, versao included, and does nothing if the folder already
            // exists.
            Directory.CreateDirectory("lotes");
            string resposta = "";
            switch (args[0])
            {
                case "versao":
                    string producao = "", homologacao = "";
                    plugin.Versao(ref resposta);
                    plugin.RetornaURLs(ref producao, ref homologacao);
                    // Versao has already filled resposta, so the version text is wrapped in place.
                    resposta = "versão " + resposta + "\nprodução: " + producao + "\nhomologação: " + homologacao;
                    break;
                case "enviar":
                    plugin.BeltaroEnviarLoteRps(Carrega<BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "consultarlote":
                    plugin.BeltaroConsultarLoteRps(Carrega<BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "consultarrps":
                    plugin.BeltaroConsultarNfseRps(Carrega<BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "consultarfaixa":
                    plugin.BeltaroConsultarNfse(Carrega<BeltaroConsultarNfseEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                case "cancelar":
                    plugin.BeltaroCancelarNfse(Carrega<BeltaroCancelarNfseEnvio>(args[1]), args[2], null, ref resposta);
                    break;
                default:
                    Console.Error.WriteLine("operação desconhecida: " + args[0]);
                    return 2;
            }
            Console.WriteLine(resposta);
            return 0;
        }
    }
}
