/*
 * Exchanges one request and one reply with a UDP peer using framed binary packets.
 * EmpacotarEnviarDados drives the sequence: EmpacotarDados builds the frame with a random
 * transaction byte, a scrambled password, a two-byte length and a trailing byte-sum check;
 * EnviarPacote sends it and resends it until a datagram arrives or the attempts run out; and
 * DesempacotarDados validates the reply and extracts its payload. Failures surface as exceptions.
 * The cLogDiario passed in is only stored.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace RepGalrenix
{
    class sockUDP
    {
        const int DLE = 0x0A;
        const int SOH = 0x01;
        const int STX = 0x02;
        const int ETX = 0x03;

        const int TIMEOUT_INTERVALO_PADRAO = 2000;  //em milisegundos
        const int TIMEOUT_QTD_TENTATIVAS_PADRAO = 4;

        private cLogDiario _log;

        /// <summary>
        /// EnviarPacote falls back to these whenever the caller passes a timeout or attempt count
        /// of zero or less; the TimeoutIntervalo and TimeoutQtdTentativas properties change them
        /// per instance.
        /// </summary>
        private int _timeoutIntervalo = TIMEOUT_INTERVALO_PADRAO;
        private int _timeoutQtdTentativas = TIMEOUT_QTD_TENTATIVAS_PADRAO;

        public int TimeoutIntervalo
        {
            get { return _timeoutIntervalo; }
            set { _timeoutIntervalo = value; }
        }

        public int TimeoutQtdTentativas
        {
            get { return _timeoutQtdTentativas; }
            set { _timeoutQtdTentativas = value; }
        }

        public sockUDP(cLogDiario log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns true when a valid reply was unpacked; a timeout, a malformed reply or a bad
        /// check byte throws instead, so false is never returned. Transacao receives the random
        /// byte chosen for this request, and DadosResposta receives the reply payload.
        /// </summary>
        public bool EmpacotarEnviarDados(string IP, int Porta, byte[] Dados, int Senha, 
            ref byte Transacao, ref byte[] DadosResposta, int TimeoutIntervalo, int TimeoutQtdTentativas)
        {
            try
            {
                byte[] Pacote = null;
                byte[] Resposta = null;

                //Empacotar Dados
                EmpacotarDados(Dados, Senha, ref Pacote);
                Transacao = Pacote[2];

                //Enviar Dados
                EnviarPacote(IP, Porta, Pacote, ref Resposta, TimeoutIntervalo, TimeoutQtdTentativas);

                //Desempacotar Dados Recebidos
                return DesempacotarDados(Resposta, ref DadosResposta);

            }
            catch 
            { 
                throw; 
            }

        }

        /// <summary>
        /// Empacota dados em pacote binário conforme protocolo Transproxy
        /// </summary>
        private void EmpacotarDados(byte[] Dados, int Senha, ref byte[] Pacote)
        {
            try
            {
                // Frame overhead: DLE, SOH, transaction, two length bytes, DLE, ETX and BCC make
                // eight bytes, plus four for the password added below. For 3 data bytes the packet
                // is 15 bytes, with data at 9 to 11, DLE at 12, ETX at 13 and BCC at 14.
                int QTD_PROT_DESP = 8;
                int dadosLen = Dados.Length;

                int PosDLEini = 0;
                int PosSOH = 1;
                int PosTransacao = 2;
                int PosSenha = 3;
                int PosQtdBytes = 3 + 4;
                int PosDados = 5 + 4;
                int PosDLEFim = dadosLen + 5 + 4;
                int PosETX = dadosLen + 5 + 4 + 1;
                int PosBCC = dadosLen + 5 + 4 + 2;

                QTD_PROT_DESP += 4;  //4 bytes do campo senha

                //montar array de dados
                Pacote = new byte[dadosLen + QTD_PROT_DESP];
                Pacote[PosDLEini] = DLE;
                Pacote[PosSOH] = SOH;
                Pacote[PosTransacao] = new cFuncoes().ByteRandomico();

                // The password is scrambled with this packet's transaction byte and stored as the
                // four bytes BitConverter produces for a UInt32, in the machine's byte order.
                UInt32 senha = new cFuncoes().EmbaralharSenha(Senha, Pacote[PosTransacao]);
                byte[] senhaBytes = BitConverter.GetBytes(senha);
                Array.Copy(senhaBytes, 0, Pacote, PosSenha, senhaBytes.Length);

                // Only the first two bytes of the int length are copied; on a little-endian
                // machine these are its low-order bytes, so the field holds values up to 65535.
                Array.Copy(BitConverter.GetBytes(dadosLen), 0, Pacote, PosQtdBytes, 2);
                Array.Copy(Dados, 0, Pacote, PosDados, dadosLen);
                Pacote[PosDLEFim] = DLE;
                Pacote[PosETX] = ETX;

                // The BCC slot is still zero when this runs, so summing the whole array gives the
                // same result as summing every byte before it.
                Pacote[PosBCC] = CalcularBCC(Pacote);

            }
            catch { throw; }
        }

        ///Estabelece comunicacao com Servidor e aguarda resposta (erro/ok)
        private void EnviarPacote(string IP, int Porta, byte[] Pacote, ref byte[] Resposta, int TimeOut, int Repeticoes)
        {

            // Zero or negative arguments fall back to the instance defaults, which are 2000 ms and
            // 4 attempts unless the properties were changed.
            if (TimeOut <= 0) { TimeOut = _timeoutIntervalo; }
            if (Repeticoes <= 0) { Repeticoes = _timeoutQtdTentativas; }

            UdpClient Conexao = null;
            try
            {
                bool RespOK = false;  
                int TentativasCon = 0;

                IPAddress ipEnviar = IPAddress.Parse(IP);
                IPEndPoint endPontoDestino = new IPEndPoint(ipEnviar, Porta);

                Conexao = new UdpClient();
                Conexao.Connect(endPontoDestino);
                
          
                // Each pass sends the whole packet once, then polls every 5 ms until a datagram is
                // waiting or TimeOut ms have passed since the send. With the defaults, a silent
                // peer gets four sends and the method throws after roughly eight seconds.
                do
                {
                    //Envio Pacote
                    Conexao.Send(Pacote, Pacote.Length);
    
                    DateTime Ultimadata = DateTime.Now;
                    Thread.Sleep(5);

                    while (true)
                    {
                        //verificar se chegaram dados
                        if (Conexao.Available > 0)
                        {
                            RespOK = true;
                            break;
                        }
 
                        //Verifica Timeout                        
                        if (this.VerificarTimeOut(Ultimadata, TimeOut))
                        {
                            TentativasCon = TentativasCon + 1;

                            // The attempt count includes the first send, so a Repeticoes of 1
                            // means no resend.
                            if (TentativasCon >= Repeticoes)  //desiste
                            {
                                throw new Exception(string.Format("Ocorreu timeout de comunicação com {0}:{1}", IP, Porta.ToString()));
                            }
                            break;  //tenta enviar o pacote novamente
                        }
                        Thread.Sleep(5);
                    }
                } while (RespOK == false);

                // A single datagram is read as the whole reply. The socket is closed here on
                // success, and on any failure in the catch, which then rethrows.
                Resposta = Conexao.Receive(ref endPontoDestino);

                Conexao.Close();
            }
            catch (Exception) { if (Conexao != null) { Conexao.Close(); } throw; }
        }

        /// Desempacota dados
        private bool DesempacotarDados(byte[] Pacote, ref byte[] Dados)
        {
            try
            {
                //pacote de resposta SEMPRE vai ter o mesmo tamanho abaixo (sem dados adicionais)
                int QTD_PROT_DESP = 8;

                int PosDLEini = 0;
                int PosSOH = 1;
                int PosQtdBytes = 3;
                int PosDados = 5;
                int PosDLEFim = -1;
                int PosETX = -1;

                // Reply frame: DLE, SOH, one unchecked byte at index 2, two length bytes at 3,
                // payload from 5, then DLE, ETX and BCC, for eight bytes of overhead in all. A
                // reply of eight bytes or fewer is rejected here, so an empty payload is never
                // accepted.
                int dadosLen = Pacote.Length - QTD_PROT_DESP;

                if (dadosLen <= 0)
                    throw new Exception(string.Format("Mensagem muito pequena [{0} bytes] " , Pacote.Length.ToString()));

                //Validar pacote retornado
                if (Pacote[PosDLEini] != DLE)
                    throw new Exception("Primeiro DLE errado. " + Pacote[PosDLEini].ToString());

                if (Pacote[PosSOH] != SOH)
                    throw new Exception("SOH errado. " + Pacote[PosSOH].ToString());

                //dados são de tamanho variável (de acordo com o comando feito por instância UDP)
                dadosLen = BitConverter.ToInt16(Pacote, PosQtdBytes);

                // The length field must account for the whole datagram. For example, a 12-byte
                // reply must declare 4, which puts DLE at 9, ETX at 10 and BCC at 11.
                if (dadosLen + QTD_PROT_DESP != Pacote.Length)
                    throw new Exception("Tamanho retornado errado. Esperado " + (dadosLen + QTD_PROT_DESP).ToString() + " veio " + Pacote.Length.ToString());

                PosDLEFim = Pacote.Length - 3;
                PosETX = Pacote.Length - 2;

                if (Pacote[PosDLEFim] != DLE)
                    throw new Exception("Segundo DLE errado. " + Pacote[PosDLEFim].ToString());

                if (Pacote[PosETX] != ETX)
                    throw new Exception("ETX errado. " + Pacote[PosETX].ToString());

                int PosBCC = Pacote.Length - 1;
                    
                //verifica BCC
                int bcc = 0;

                // The check byte is the sum of every byte before the last, taken modulo 256; bytes
                // summing to 300 must be followed by 44.
                for (int i = 0; i < PosBCC; i++)
                    bcc = bcc + Pacote[i];
               
                bcc = bcc % 256;

                if (Pacote[PosBCC] != (byte)bcc)
                    throw new Exception("BCC errado. Esperado " + bcc.ToString() + " veio " + Pacote[PosBCC].ToString());

                //desempacota dados
                Dados = new byte[dadosLen];
                Array.Copy(Pacote, PosDados, Dados, 0, dadosLen);

                return (true);
            }

            catch { throw; }
        }

        /// Calcula o BCC da mensagem a ser enviada
        /// Utilizando todos os bytes da mensagem
        private byte CalcularBCC(byte[] Dados)
        {
            // Passes the last index as ByteFinal, so the range covers the whole array.
            return (CalcularBCC(Dados, 0, Dados.Length - 1));
        }

        /// <summary>
        /// Calcula o BCC da mensagem do início até ByteFinal
        /// </summary>
        /// <param name="Dados">Buffer a ser calculado BCC</param>
        /// <param name="ByteFinal"> Byte Final a ser calculado (é Incluso)</param>
        private byte CalcularBCC(byte[] Dados, int ByteFinal)
        {
            return (CalcularBCC(Dados, 0, ByteFinal));
        }

        /// <summary>
        /// Calcula o BCC da mensagem sobre uma determinada faixa de Bytes [ByteInicial-ByteFinal]
        /// </summary>
        private byte CalcularBCC(byte[] Dados, int ByteInicial, int ByteFinal)
        {
            try
            {
                int bcc = 0;

                // Both ends are inclusive. Indices past the end of the array are skipped by the
                // break below, so an oversized ByteFinal simply stops at the last byte.
                for (int i = ByteInicial; i <= ByteFinal; i++)
                {
                    if (i > Dados.Length - 1)
                        break;
                    bcc += Dados[i];
                }
                bcc = bcc % 256;

                return ((byte)bcc);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

        }

        /// Verificar se ultrapassou o timeout passado como parametro 
        private bool VerificarTimeOut(DateTime UltimaData, int TimeOut)
        {
            try
            {
                // A zero timeout counts as already expired, so EnviarPacote would move on to the
                // next attempt on its first poll.
                if (TimeOut == 0)
                    return true;

                if (DateTime.Now.CompareTo(UltimaData.AddMilliseconds(TimeOut)) > 0)
                    return true;

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
