/*
 * Sends RPS batches and cancellations to a SOAP service and stores the outcomes as files under the
 * lotes folder, where the query methods later read them. On send, the RPS number is first looked
 * up in a local CNPJ.AIDF file to get its verification code. The batch is then mapped into the
 * service's dataset, serialized to XML and posted. The service reply is rewritten into response
 * XML in the nfse.xsd namespace and saved under three keys built from the CNPJ and the note or RPS
 * number. The query methods never call the service; they only reread those files. A query or
 * cancel therefore finds data only after a successful send for the same note, and each method's
 * key format must match the one written on send.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Net;
using System.Net.Security;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using nfsetipos;
using nfsecomum;

namespace plugins
{
    /// <summary>
    /// Plugin for the municipalities named by the int constants below. Each public method takes a
    /// request object and hands its XML result back through the ref resposta parameter.
    /// </summary>
    public class plugin_gardevia13 : nfsecomum.IPluginSolucao
    {
        /// <summary>
        /// Value handed back by Versao. VERSAO below is only written into the log lines at the
        /// start of each operation.
        /// </summary>
        private const string VERSAONOVA = "4";
        private const string VERSAO = "v4 14/09/2023";
        private const string NAMESPACE = "nfse_gardevia_enviarloterps";
        private const string CABECALHO = "<cabecalho versao=1><versaoDados>1.3</versaoDados></cabecalho>";
        /// <summary>
        /// Municipal codes compared against CodigoMunicipio to pick per-city field values in the
        /// conversions; cities not listed fall into the else branches.
        /// </summary>
        private const int PATOS_DE_MINAS = 3148004;
        private const int MONTE_CARMELO = 3143104;
        private const int ARAXA = 3104007;

        /// <summary>
        /// Sets the ref parameter to VERSAONOVA; the label in VERSAO is never returned here.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }


        /// <summary>
        /// Fills only the production slot with a service URL; the homologation slot gets a text
        /// message rather than a URL.
        /// </summary>
        public void RetornaURLs (ref string producao, ref string homologacao)
        {
            producao = "http://203.0.113.10/wsgarrovik/eSiat.asmx?WSDL";
            homologacao = "Não possui";
        }

        #region "Validação Certificado SSL"

        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {

            Log.WriteLine("Validando certificado: " + certificate.GetName());

            return (true);
        }

        #endregion

        #region "Funçoes de conversão"
        /// <summary>
        /// Builds the lotes key for an RPS by parsing the number as int, which drops leading zeros:
        /// cnpj "X" with rps "00012" gives "X.rps12". This lets the send and query paths agree even
        /// if one side pads the number. A non-numeric rps is logged and yields the fixed key "xxx".
        /// </summary>
        private static string MontaChaveRps(string cnpj, string rps)
        {
            int rpsInt = 0;
            if (int.TryParse(rps, out rpsInt))
            {
                return (cnpj + ".rps" + rpsInt.ToString());
            }
            else
            {
                Log.WriteLine("ERRO ao converter RPS para int: " + rps);

                return("xxx");
            }
        }
        #endregion
        #region "BeltaroEnviarLoteRps"
        /// <summary>
        /// Sends a batch only when CNPJ.AIDF exists in the working directory and holds the first
        /// RPS's number. The code found there goes into every RPS of the batch. After the call, the
        /// reply is saved under lotes keys that the query and cancel methods read back. resposta
        /// ends up with a receipt whose Protocolo is the .rps key, or with the error XML from the
        /// AIDF checks.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {

            Log.WriteLine("plugin_gardevia BeltaroEnviarLoteRps " + VERSAO);

            string fileName = "";
            string codVer = "";

            string cnpj = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            fileName = cnpj + ".AIDF";

            // The AIDF check uses only ListaRps[0]; other RPS in the same batch are not looked up.
            if (File.Exists(Directory.GetCurrentDirectory() + "\\" + fileName))
            {
                //verifica se o rps existe no arquivo e pega o codVer
                string rpsNumero = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
                // Returns "OK" and fills codVer on a match; otherwise it returns ready-made error
                // XML, which is passed straight back as resposta.
                string retorno = RetornaCodVer(rpsNumero, fileName, ref codVer);

                if (retorno.Equals("OK"))
                {
                    nfse_gardevia_enviarloterps.NewDataSet xml = ConverteEnviarLoteRpsEnvio(envio, codVer);

                    // 512000 is only the starting capacity; the MemoryStream grows as needed. The
                    // whole stream is then copied to a byte array and decoded as UTF-8 to get the
                    // request text.
                    System.IO.Stream stream = new System.IO.MemoryStream(512000);
                    System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_gardevia_enviarloterps.NewDataSet));
                    x.Serialize(stream, xml);
                    stream.Seek(0, SeekOrigin.Begin);
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, (int)stream.Length);
                    string enviarXml = System.Text.Encoding.UTF8.GetString(data);
                    Log.WriteLine("ENVIO convertido\r\n" + enviarXml);

                    // Loading into XmlDocument and taking OuterXml re-renders the serialized text
                    // before it is logged and sent. No content is added in between.
                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                    xDoc.LoadXml(enviarXml);

                    enviarXml = xDoc.OuterXml;
                    Log.WriteLine("ENVIO assinado\r\n" + enviarXml);

                    proxy_gardevia_enviarloterps.eSiat ws = new proxy_gardevia_enviarloterps.eSiat();
                    ws.Url = url;
                    Log.WriteLine("url = " + ws.Url);

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                    // A client certificate is attached only for https URLs; plain http calls go
                    // out without one.
                    if (url.StartsWith("https"))  {
                        ws.ClientCertificates.Add (certificado);
                    }

                    string result = ws.RecepcionarLoteRps(enviarXml);
                    Log.WriteLine("RESPOSTA\r\n" + result);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(result);

                    string resp = "";
                    // Starts as the bare CNPJ. It is used as a prefix for the note keys and then
                    // replaced by the .rps key further down.
                    string chave = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;


                    // The reply is judged by the first tsFlgEtt element in any namespace: "F"
                    // means rejection. Any other value, or a reply where the element exists, is
                    // treated as success. A reply with no such element makes the [0] index throw.
                    XmlNodeList nodeValidacaoFalha = doc.GetElementsByTagName("tsFlgEtt", "*");

                    if (nodeValidacaoFalha[0].InnerText.Equals("F"))
                    {
                        Log.WriteLine("Nota com Erros !");
                        // Only the first tsDesOco text is reported, wrapped as a single E99
                        // message with Situacao 3.
                        XmlNodeList errosNaNota = doc.GetElementsByTagName("tsDesOco", "*");
                        resp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + errosNaNota[0].InnerText + "</Mensagem><Correcao>E99</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                    }
                    else
                    {
                        
                        Log.WriteLine("Nota Efetivada com sucesso !!");
                        string numeroNota = doc.GetElementsByTagName("tsNumNot", "*")[0].InnerText;
                        string numeroRps = doc.GetElementsByTagName("tsNumRps", "*")[0].InnerText;
                        string codigoVerificacao = doc.GetElementsByTagName("tsCodVer", "*")[0].InnerText;
                        string dataAtual = DateTime.Now.ToString();
                        // Assumes DateTime.Now.ToString() gives "dd/MM/yyyy HH:mm:ss". Chars 6-9
                        // become the year, 3-4 the month and 0-1 the day, and everything from
                        // index 11 on is kept as the time after "T". That yields
                        // yyyy-MM-ddTHH:mm:ss, which is also reused as Competencia.
                        string dataEmissao = dataAtual.Substring(6, 4) + "-" + dataAtual.Substring(3, 2) + "-" + dataAtual.Substring(0, 2) + "T" + dataAtual.Substring(11, (dataAtual.Length - 11));

                        resp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse><CompNfse><Nfse versao=\"2.00\"><InfNfse><Numero>" + numeroNota + "</Numero><CodigoVerificacao>" + codigoVerificacao + "</CodigoVerificacao><DataEmissao>" + dataEmissao + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + numeroRps + "</Numero><Serie>RPS</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + dataEmissao + "</DataEmissao> <Status>0</Status></Rps><Competencia>" + dataEmissao + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarLoteRpsResposta>";
                        // Stores "access key|verification code" under CNPJ+note number with no
                        // separator. ConverteCancelarNfseEnvio rebuilds this key and splits the
                        // line on '|' to refill tsChvAcs and tsCodVer.
                        string dadosNota = Funcoes.FunGenericas.BuscaChaveConfigurador(envio) + "|" + codigoVerificacao; 
                        GravaRetornoConsultarLote(dadosNota, chave + numeroNota);
                        // Full note response kept under CNPJ.nfse+number for BeltaroConsultarNfse.
                        // The resp string is built on one line because readers take only the first
                        // line.
                        GravaRetornoConsultarLote(resp, chave + ".nfse" + numeroNota);
                    }

                    // Keyed by the first ComplementoRps entry's number, not ListaRps[0]. The
                    // result is what BeltaroConsultarLoteRps receives back as Protocolo and what
                    // BeltaroConsultarNfseRps rebuilds from CNPJ and RPS number.
                    chave = MontaChaveRps(chave, envio.ComplementoRps[0].IdentificacaoRps.Numero);

                    // Written on both success and rejection, so a later lot query returns the same
                    // Situacao 4 or Situacao 3 XML built above.
                    GravaRetornoConsultarLote(resp, chave);
                    // DataRecebimento is taken from the first RPS's emission date, not from the
                    // time of sending.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + envio.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote><DataRecebimento>" + envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataRecebimento><Protocolo>" + chave + "</Protocolo></EnviarLoteRpsResposta>";
                }
                else
                {
                    resposta = retorno;
                }
            }
            else
            {
                resposta = MensagemErro(cnpj);
            }
        }

        #endregion

        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
        }

        /// <summary>
        /// Answers from disk only: the protocol handed out by BeltaroEnviarLoteRps is a file name
        /// under lotes, and its first line is returned unchanged.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_gardevia BeltaroConsultarLoteRps " + VERSAO);

            string consultaLoteRps = "";

            try
            {
                StreamReader readerLote = new StreamReader("lotes\\" + envio.ConsultarLoteRpsEnvio.Protocolo);
                consultaLoteRps = readerLote.ReadLine();
                readerLote.Close();
            }
            catch
            {
                // Any failure opening or reading the file, not only a missing file, produces this
                // Situacao 3 message. The chained assignment is then overwritten by the same value
                // below.
                consultaLoteRps = resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + envio.ConsultarLoteRpsEnvio.Protocolo + " não encontrado na pasta lotes!</Mensagem><Correcao>Informe um arquivo válido!</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }

            resposta = consultaLoteRps;

        }

        /// <summary>
        /// Rebuilds the .rps key with MontaChaveRps, so an RPS number with or without leading zeros
        /// finds the same file.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_gardevia BeltaroConsultarNfseRps " + VERSAO);

            string consultaNfseRps = "";
            string chave = MontaChaveRps(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero);

            Log.WriteLine("chave = " + chave);
            try
            {
                StreamReader readerLote = new StreamReader("lotes\\" + chave);
                consultaNfseRps = readerLote.ReadLine();
                readerLote.Close();
                // Turns the stored lot response into an RPS query response by plain text
                // replacement. The root element is renamed, both Situacao values are removed and
                // the ListaNfse wrapper is dropped, leaving CompNfse directly under the root.
                consultaNfseRps = consultaNfseRps.Replace("ConsultarLoteRpsResposta", "ConsultarNfseRpsResposta").Replace("<Situacao>4</Situacao>", "").Replace("<Situacao>3</Situacao>", "").Replace("<ListaNfse>", "").Replace("</ListaNfse>", "");
            }
            catch
            {
                consultaNfseRps = "<ConsultarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + chave + " não encontrado na pasta lotes!</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }

            resposta = consultaNfseRps;
        }

        /// <summary>
        /// Looks up only NumeroNfseInicial; the rest of the range is not used. The number is
        /// reduced the same way as in cancellation: "XXXX000045" loses its first four characters
        /// and then its leading zeros, giving key CNPJ.nfse45.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        { 
            Log.WriteLine("plugin_gardevia BeltaroConsultarNfse " + VERSAO);

            string consultaNfse = "";
            string chave = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item  + ".nfse" + TiraZeroString(envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial.Substring(4));
            
            Log.WriteLine("chave = " + chave);
            try
            {
                StreamReader readerLote = new StreamReader("lotes\\" + chave);
                consultaNfse = readerLote.ReadLine();
                readerLote.Close();
                // Same text rewrite as the RPS query, but renaming the root to
                // ConsultarNfseFaixaResposta.
                consultaNfse = consultaNfse.Replace("ConsultarLoteRpsResposta", "ConsultarNfseFaixaResposta").Replace("<Situacao>4</Situacao>", "").Replace("<Situacao>3</Situacao>", "").Replace("<ListaNfse>", "").Replace("</ListaNfse>", "");
            }
            catch
            {
                consultaNfse = "<ConsultarNfseFaixaResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>99</Codigo><Mensagem>Arquivo " + chave + " não encontrado na pasta lotes!</Mensagem><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }

            resposta = consultaNfse;
        }

        /// <summary>
        /// Unlike the queries, this calls the service. Its success reply is built from the
        /// request's own fields, because the service reply is only checked for the tsFlgEtt flag.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {           
           
            Log.WriteLine("plugin_gardevia BeltaroCancelarNfse " + VERSAO);

            nfse_gardevia_enviarCancelamento.NewDataSet xml = ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio, envio);

            System.IO.Stream stream = new System.IO.MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(nfse_gardevia_enviarCancelamento.NewDataSet));
            x.Serialize(stream, xml);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, (int)stream.Length);
            string enviarXml = System.Text.Encoding.UTF8.GetString(data);
            Log.WriteLine("ENVIO convertido\r\n" + enviarXml);

            // The cancellation goes through the same proxy class as sending, with a different
            // operation. No client certificate is attached here.
            proxy_gardevia_enviarloterps.eSiat ws = new proxy_gardevia_enviarloterps.eSiat();
            ws.Url = url;
            Log.WriteLine("url = " + ws.Url);

            string result = ws.RecepcionarConsultaNotaCancelada(enviarXml);
            Log.WriteLine("RESPOSTA = " + result);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);

            XmlNodeList nodeValidacaoFalha = doc.GetElementsByTagName("tsFlgEtt", "*");

            // Same rejection test as when sending: the first tsFlgEtt equal to "F" means failure,
            // and only the first tsDesOco text is reported.
            if (nodeValidacaoFalha[0].InnerText.Equals("F"))
            {
                Log.WriteLine("Cancelamento com Erros !");
                XmlNodeList errosNaNota = doc.GetElementsByTagName("tsDesOco", "*");
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><descricao>" + errosNaNota[0].InnerText + "</descricao><Correcao></Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
            else
            {
                Log.WriteLine("Cancelamento efetivado com sucesso !");
                string numeroNota = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
                string cnpj = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                string inscMun = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
                string codMun = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString();
                string dtHora = DateTime.Now.ToString("");

                // CodigoCancelamento is fixed at 2, and the Id attributes are left empty.
                resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao Id=\"\"><Pedido><InfPedidoCancelamento Id=\"\"><IdentificacaoNfse><Numero>" + numeroNota + "</Numero><CpfCnpj><Cnpj>" + cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + inscMun + "</InscricaoMunicipal><CodigoMunicipio>" + codMun + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + dtHora + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
            }
        }

        /// <summary>
        /// Maps a batch into the service dataset: one lot item holding one entry per RPS, each with
        /// its service lines. Each RPS needs a ComplementoRps entry matching its number, series and
        /// type. Fields such as the state registration, city name and note are read from that entry
        /// without a null check.
        /// </summary>
        private nfse_gardevia_enviarloterps.NewDataSet ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio origEnvio, string codVer)
        {
            EnviarLoteRpsEnvio orig = origEnvio.EnviarLoteRpsEnvio;
            nfse_gardevia_enviarloterps.NewDataSet xml = new nfse_gardevia_enviarloterps.NewDataSet();
            xml.Items = new nfse_gardevia_enviarloterps.tcLoteRps[1];
            xml.Items[0] = new nfse_gardevia_enviarloterps.tcLoteRps();
            // The access key comes from the configurator for the whole batch. The same value is
            // saved after a successful send for later cancellation.
            xml.Items[0].tsChvAcs = Funcoes.FunGenericas.BuscaChaveConfigurador(origEnvio);
            // For PATOS_DE_MINAS the registration field holds the lot's InscricaoMunicipal.
            // Elsewhere it holds the credential user, or stays unset when there are no
            // credentials.
            if (origEnvio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio == PATOS_DE_MINAS)
                xml.Items[0].tsCodCadBic = orig.LoteRps.InscricaoMunicipal;
            else
            {
                if (origEnvio.Credenciais != null)
                    xml.Items[0].tsCodCadBic = origEnvio.Credenciais.Usuario;
            }
            xml.Items[0].tsVrsArq = "1";

            // Iterates QuantidadeRps, not ListaRps.Length, so the declared count must not exceed
            // the list size.
            for (int i = 0; i < orig.LoteRps.QuantidadeRps; i++)
            {
                nfsetipos.tcInfRps rps = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfDeclaracaoPrestacaoServico infDeclaracao = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcComplementoRps correspondenteRps = null;
                // No break: if several complements match, the last one wins.
                for (int j = 0; j < origEnvio.ComplementoRps.Length; j++)
                {
                    nfsetipos.tcIdentificacaoRps ident = origEnvio.ComplementoRps[j].IdentificacaoRps;
                    if (ident.Numero.Equals(rps.IdentificacaoRps.Numero) && ident.Serie.Equals(rps.IdentificacaoRps.Serie) && ident.Tipo.Equals(rps.IdentificacaoRps.Tipo))
                    {
                        correspondenteRps = origEnvio.ComplementoRps[j];
                    }
                }

                // The RPS array is created on the first pass and sized by QuantidadeRps.
                if (xml.Items[0].tcRps == null)
                    xml.Items[0].tcRps = new nfse_gardevia_enviarloterps.tcLoteRpsTcRpsTcInfRps[orig.LoteRps.QuantidadeRps];
                xml.Items[0].tcRps[i] = new nfse_gardevia_enviarloterps.tcLoteRpsTcRpsTcInfRps();
                xml.Items[0].tcRps[i].tsNumRps = rps.IdentificacaoRps.Numero;
                // Every RPS in the batch receives the single code found in the AIDF file for the
                // first RPS.
                xml.Items[0].tcRps[i].tsCodVer = codVer;

                if (origEnvio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio == PATOS_DE_MINAS || origEnvio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio == ARAXA)
                    xml.Items[0].tcRps[i].tsVrsImp = "5";
                else
                    xml.Items[0].tcRps[i].tsVrsImp = "3";

                #region "Tomador"
                nfsetipos.tcDadosTomador tomador = infDeclaracao.Tomador;
                xml.Items[0].tcRps[i].tsNumDocTmd = tomador.IdentificacaoTomador.CpfCnpj.Item;
                xml.Items[0].tcRps[i].tsInsEstTmd = (correspondenteRps.InscricaoEstadualTomador != null && !correspondenteRps.InscricaoEstadualTomador.Equals(""))?  correspondenteRps.InscricaoEstadualTomador: "";
                if (tomador.IdentificacaoTomador.InscricaoMunicipal == null)
                {
                    xml.Items[0].tcRps[i].tsInsMunTmd = "";
                }
                else
                {
                    xml.Items[0].tcRps[i].tsInsMunTmd = tomador.IdentificacaoTomador.InscricaoMunicipal;
                }
                xml.Items[0].tcRps[i].tsNomTmd = tomador.RazaoSocial;
                xml.Items[0].tcRps[i].tsDesEndTmd = tomador.Endereco.Endereco;
                xml.Items[0].tcRps[i].tsNomBaiTmd = tomador.Endereco.Bairro;
                xml.Items[0].tcRps[i].tsNomCidTmd = correspondenteRps.NomeMunicipioTomador;
                xml.Items[0].tcRps[i].tsCodEstTmd = tomador.Endereco.Uf;

                // The phone is omitted for ARAXA. For other cities TrataTelefone must succeed, so
                // a non-numeric phone aborts the whole conversion.
                if (origEnvio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio != ARAXA)
                    xml.Items[0].tcRps[i].tsTlfTmd = TrataTelefone(tomador.Contato.Telefone);

                // Short CEPs are left-padded with zeros, e.g. "3850000" becomes "03850000"; longer
                // values pass through untouched.
                if (tomador.Endereco.Cep.Length < 8)
                {
                    xml.Items[0].tcRps[i].tsCEPTmd = tomador.Endereco.Cep.PadLeft(8, '0');
                }
                else
                {
                    xml.Items[0].tcRps[i].tsCEPTmd = tomador.Endereco.Cep;
                }
                if (tomador.Contato.Email == null)
                {
                    xml.Items[0].tcRps[i].tsEmlTmd = "";
                }
                else
                {
                    xml.Items[0].tcRps[i].tsEmlTmd = tomador.Contato.Email;
                }
                #endregion

                nfsetipos.tcDadosServico servico = infDeclaracao.Servico;
                nfsetipos.tcValoresDeclaracaoServico valores = servico.Valores;
                #region "Serviço"
                if (infDeclaracao.Servico.CodigoTributacaoMunicipio == null)
                {
                    xml.Items[0].tcRps[i].tsCodAti = "";
                }
                else
                {
                    xml.Items[0].tcRps[i].tsCodAti = infDeclaracao.Servico.CodigoTributacaoMunicipio;
                }
                // "N2" follows the current culture. Under a comma-decimal culture 1234.5 becomes
                // "1.234,50", matching the literal "0,00" used for the discount below.
                xml.Items[0].tcRps[i].tsPerAlq = valores.Aliquota.ToString("N2");

                int codMunPrestador = origEnvio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;
                int codMunServico = infDeclaracao.Servico.CodigoMunicipio;

                // Tax form and type are chosen in order: Simples Nacional first, then a
                // non-positive rate, then withheld or not. In the last two cases the values also
                // depend on whether the service city differs from the provider city. For example,
                // rate 2, IssRetido 1 and a different city yield "0" and "4".
                if (infDeclaracao.OptanteSimplesNacional == 1)
                {
                    xml.Items[0].tcRps[i].tsFrmTrb = "11";
                    xml.Items[0].tcRps[i].tsTipRec = "3";
                }
                else
                {
                    if (valores.Aliquota <= 0)
                    {
                        xml.Items[0].tcRps[i].tsFrmTrb = "3";
                        xml.Items[0].tcRps[i].tsTipRec = "5";
                    }
                    else
                    {
                        xml.Items[0].tcRps[i].tsFrmTrb = "0";
                        if (infDeclaracao.Servico.IssRetido == 1)
                        {
                            xml.Items[0].tcRps[i].tsTipRec = "1";
                            if (codMunServico != codMunPrestador)
                                xml.Items[0].tcRps[i].tsTipRec = "4";
                        }
                        else
                        {
                            if (codMunServico != codMunPrestador)
                            {
                                xml.Items[0].tcRps[i].tsTipRec = "2";
                            }
                            else
                            {
                                xml.Items[0].tcRps[i].tsTipRec = "0";
                            }
                        }
                    }
                }

                // FormataDate relies on ToString() giving dd/MM/yyyy first; ARAXA also needs the
                // same value as the NFS-e emission date.
                xml.Items[0].tcRps[i].tsDatEmsRps = FormataDate(rps.DataEmissao.ToString());

                if (origEnvio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio == ARAXA)
                    xml.Items[0].tcRps[i].tsDatEmsNFSe = FormataDate(rps.DataEmissao.ToString());

                xml.Items[0].tcRps[i].tsVlrDed = valores.ValorDeducoes.ToString("N2");
                xml.Items[0].tcRps[i].tsVlrDsc = "0,00";
                xml.Items[0].tcRps[i].tsVlrPIS = valores.ValorPis.ToString("N2");
                xml.Items[0].tcRps[i].tsVlrCOFINS = valores.ValorCofins.ToString("N2");
                xml.Items[0].tcRps[i].tsVlrINSS = valores.ValorInss.ToString("N2");
                xml.Items[0].tcRps[i].tsVlrIR = valores.ValorIr.ToString("N2");
                xml.Items[0].tcRps[i].tsVlrCSLL = valores.ValorCsll.ToString("N2");
                xml.Items[0].tcRps[i].tsVlrOtrRtn = valores.OutrasRetencoes.ToString("N2");
                xml.Items[0].tcRps[i].tsDesOtrRtn = "";
                // A missing note becomes three spaces rather than an empty string.
                if (correspondenteRps.Observacao == null)
                {
                    xml.Items[0].tcRps[i].tsObs = "   ";
                }
                else
                {
                    xml.Items[0].tcRps[i].tsObs = correspondenteRps.Observacao;
                }
                #endregion

                // Sized for every service complement in the request. Only those matching this RPS
                // are filled, and the array is trimmed to k afterwards, so no null slots are
                // serialized.
                xml.Items[0].tcRps[i].tcItensRps = new nfse_gardevia_enviarloterps.tcLoteRpsTcRpsTcInfRpsTcItensRpsTcItemRps[origEnvio.ComplementoServicos.Length];
                int k = 0;
                for (int j = 0; j < origEnvio.ComplementoServicos.Length; j++)
                {
                    nfsetipos.tcIdentificacaoRps servId = origEnvio.ComplementoServicos[j].IdentificacaoRps;
                    if (servId.Numero.Equals(rps.IdentificacaoRps.Numero) && servId.Serie.Equals(rps.IdentificacaoRps.Serie) && servId.Tipo.Equals(rps.IdentificacaoRps.Tipo))
                    {
                        xml.Items[0].tcRps[i].tcItensRps[k] = new nfse_gardevia_enviarloterps.tcLoteRpsTcRpsTcInfRpsTcItensRpsTcItemRps();
                      
                        xml.Items[0].tcRps[i].tcItensRps[k].tsDesSvc = origEnvio.ComplementoServicos[j].Servico.Discriminacao;
                        xml.Items[0].tcRps[i].tcItensRps[k].tsSeqItem = (k+1).ToString();

                        decimal descontosServ = origEnvio.ComplementoServicos[j].Servico.Valores.DescontoCondicionado + origEnvio.ComplementoServicos[j].Servico.Valores.DescontoIncondicionado;

                        // With any discount, the line is sent as quantity 1 at the complement's
                        // total ValorServicos instead of quantity times unit price. The discount
                        // amount itself is not sent on the item.
                        if (descontosServ > 0)
                        {
                            xml.Items[0].tcRps[i].tcItensRps[k].tsQdeSvc = "1";
                            xml.Items[0].tcRps[i].tcItensRps[k].tsVlrUnt = origEnvio.ComplementoServicos[j].Servico.Valores.ValorServicos.ToString("N2");
                        }
                        else
                        {
                            xml.Items[0].tcRps[i].tcItensRps[k].tsQdeSvc = origEnvio.ComplementoServicos[j].Quantidade.ToString();
                            xml.Items[0].tcRps[i].tcItensRps[k].tsVlrUnt = origEnvio.ComplementoServicos[j].ValorUnitario.ToString("N2");
                        }
                        k++;
                    }
                }
                Array.Resize(ref xml.Items[0].tcRps[i].tcItensRps, k);
            }

            return xml;
        }

        /// <summary>
        /// Builds the cancellation dataset. The access key and verification code come from the file
        /// saved when the note was sent, so cancelling works only for notes sent through this
        /// plugin that are still in lotes.
        /// </summary>
        public nfse_gardevia_enviarCancelamento.NewDataSet ConverteCancelarNfseEnvio(nfsetipos.CancelarNfseEnvio orig, nfsetipos.BeltaroCancelarNfseEnvio origEnvio)
        {
            nfse_gardevia_enviarCancelamento.NewDataSet xml = new nfse_gardevia_enviarCancelamento.NewDataSet();
            xml.Items = new nfse_gardevia_enviarCancelamento.tcLoteCancelamento[1];

            xml.Items[0] = new nfse_gardevia_enviarCancelamento.tcLoteCancelamento();

            // Same number reduction as BeltaroConsultarNfse, e.g. "XXXX000045" becomes "45",
            // appended to the CNPJ with no separator. This must match the CNPJ+note key written in
            // BeltaroEnviarLoteRps.
            string chNum = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item + TiraZeroString(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4));

            // When the file is missing, RetornaDadosNota returns "". The split then gives one
            // empty element, which both guards below use to skip the key and the code.
            string [] valoresAssociados = RetornaDadosNota(chNum).Split('|');
            for (int i = 0; i < valoresAssociados.Length; i++) Log.WriteLine ("|" + valoresAssociados[i]);
            
            if (!valoresAssociados[0].Equals("")) xml.Items[0].tsChvAcs = valoresAssociados[0];


            if (origEnvio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio == PATOS_DE_MINAS)
                xml.Items[0].tsCodCadBic = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            else
            {
                if (origEnvio.Credenciais != null)
                    xml.Items[0].tsCodCadBic = origEnvio.Credenciais.Usuario; 
            }

            // Defaults to "1". ARAXA overrides it with "4", and the PATOS_DE_MINAS branch only
            // repeats the default.
            xml.Items[0].tsVrsArq = "1";

            if (origEnvio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio == PATOS_DE_MINAS)
                xml.Items[0].tsVrsArq = "1";
            else if(origEnvio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio == ARAXA)
                xml.Items[0].tsVrsArq = "4";
            

            xml.Items[0].tcNotCan = new nfse_gardevia_enviarCancelamento.tcLoteCancelamentoTcNotCanTcInfNotCan[1];
            xml.Items[0].tcNotCan[0] = new nfse_gardevia_enviarCancelamento.tcLoteCancelamentoTcNotCanTcInfNotCan();
            xml.Items[0].tcNotCan[0].tsNumNot = TiraZeroString(orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(4));            
            // Index 1 is read only when index 0 is non-empty, so the saved line needs the
            // "key|code" shape.
            if (!valoresAssociados[0].Equals(""))  xml.Items[0].tcNotCan[0].tsCodVer = valoresAssociados[1];

            xml.Items[0].tcNotCan[0].tsDesMotCan = "Cancelamento de nota através do Web Service.";

            return xml;
        }
        /// <summary>
        /// Reorders a dd/MM/yyyy-prefixed string into yyyyMMdd: chars 6-9, then 3-4, then 0-1. Any
        /// time part is dropped.
        /// </summary>
        private string FormataDate(string date)
        {
            return (date.Substring(6, 4) + date.Substring(3, 2) + date.Substring(0, 2));
        }
        /// <summary>
        /// Returns the first line of lotes\chave, or "" when opening or reading fails. The failure
        /// is only logged.
        /// </summary>
        private string RetornaDadosNota(string chave)
        {
            string dadosNota = "";
            try
            {
                StreamReader readerLote = new StreamReader("lotes\\" + chave);
                dadosNota = readerLote.ReadLine();
                
            }
            catch
            {
               Log.WriteLine("Arquivo " + chave + " não encontrado !!!");
            }
            return dadosNota;
        }
        /// <summary>
        /// Both values must parse as Int32. For example, "0000000120" against "0000000100" gives
        /// true, meaning the requested RPS lies beyond the last AIDF1 sequence.
        /// </summary>
        private bool verificaRpsMaiorRpsArq(string rps, string ultimoRpsArq)
        {
            int rpsOrigem = Convert.ToInt32(rps);
            int rpsArquivo = Convert.ToInt32(ultimoRpsArq);
            Log.WriteLine("rpsOri:" + rpsOrigem);
            Log.WriteLine("rpsArquivo:" + rpsArquivo);

            if (rpsOrigem > rpsArquivo) { return true; } else return false;
        }
        /// <summary>
        /// Scans the AIDF file line by line. Only lines longer than 25 characters count. Characters
        /// 11-20 hold the 10-digit RPS number, and the 10 characters from 21 hold its verification
        /// code. The input is zero-padded to match, so "57" is compared as "0000000057".
        /// </summary>
        private string RetornaCodVer(string numrps, string nomarq, ref string codVer)
        {
            System.IO.StreamReader file = new System.IO.StreamReader(nomarq);
            string line = "";
            string ultimoRpsArq = "";

            numrps = numrps.PadLeft(10, '0');

            while ((line = file.ReadLine()) != null)
            {
                if (line.Length > 25)
                {
                    if (line.Substring(11, 10).Equals(numrps))
                    {
                        codVer = line.Substring(21, 10);
                        return "OK";
                    }
                    else
                    {
                        // Lines beginning with AIDF1, in any case, mark sequence boundaries. The
                        // last one seen before the end of the file supplies the upper limit for
                        // the error message.
                        if (line.ToUpper().StartsWith("AIDF1"))
                        {
                            ultimoRpsArq = line.Substring(11, 10);
                        }
                    }

                }
            }
            // On no match, the error says the RPS is beyond the last AIDF1 number if it is larger,
            // or that it is simply absent from the file.
            if (verificaRpsMaiorRpsArq(numrps, ultimoRpsArq))
            {
                return RetornaErroArq(numrps, ultimoRpsArq);
            }
            else return RetornaErroArq(numrps);
        }       
        /// <summary>
        /// Overwrites any existing file with the same key, so a resend of the same RPS or note
        /// replaces the earlier result.
        /// </summary>
        private void GravaRetornoConsultarLote(string resposta, string chave)
        {
            StreamWriter writerLote = new StreamWriter("lotes\\" + chave);
            writerLote.WriteLine(resposta);
            writerLote.Close();
        }
        /// <summary>
        /// Drops leading zeros by parsing as Int32, e.g. "000045" becomes "45". A non-numeric or
        /// over-large value throws.
        /// </summary>
        private string TiraZeroString(string numZero)
        {
            return Int32.Parse(numZero).ToString();
        }
        private string MensagemErro(string cnpj)
        {
            string resultado = "<EnviarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Nenhum arquivo (" + cnpj + ".AIDF), foi localizado</Mensagem><Correcao>Incluir arquivo (" + cnpj + ".AIDF) na pasta [bin] do integrador, contendo os RPS a serem utilizados!</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
     
            return resultado;
        }
        private string RetornaErroArq(string numRps, string numUltRpsArq)
        {
            string resultado = "<EnviarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>O RPS " + numRps + ", é maior que a úlitma sequência de RPS ( " + numUltRpsArq + " ) permitida para ser enviada dentro do arquivo (.AIDF) localizado na pasta [bin] do integrador.</Mensagem><Correcao>Enviar um RPS com uma sequência menor que a maior sequência existênte no arquivo que é a " + numUltRpsArq + ". </Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
            return resultado;
        }
        private string RetornaErroArq(string numRps)
        {
            string resultado = "<EnviarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>O RPS " + numRps + ", não foi encontrado dentro do arquivo (.AIDF).</Mensagem><Correcao>Enviar um RPS que exista dentro do arquivo (.AIDF) na pasta [bin] do integrador</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
            return resultado;
        }

        /// <summary>
        /// Strips parentheses, hyphens and spaces, then parses as Int64, which also removes leading
        /// zeros. For example, "(034) 3333-4444" becomes "3433334444".
        /// </summary>
        private string TrataTelefone(string telefone)
        {
            telefone = telefone.Replace(")", "").Replace("(", "").Replace("-", "").Replace(" ", "").Trim();
            return Convert.ToInt64(telefone).ToString();
        }
    }

}
