// Stand-in for the NFS-e integrator's Funcoes library: the access key that its configurator keeps for each prestador.
using System.IO;
using nfsetipos;

namespace Funcoes
{
    public static class FunGenericas
    {
        // The key of the lote's prestador, from <cnpj>.chave in the working folder; "" when there is none.
        public static string BuscaChaveConfigurador(BeltaroEnviarLoteRpsEnvio envio)
        {
            string arquivo = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + ".chave";
            return File.Exists(arquivo) ? File.ReadAllText(arquivo).Trim() : "";
        }
    }
}
