/*
 * Standalone helpers that share no state, each working only on its arguments. They cover
 * reversible XOR scrambling of an integer with an entry from a fixed table, random bytes, and
 * copying numbers and text into and out of byte buffers. They also cover date text in AAAAMMDD
 * order, stripping text down to its content or its digits, and packing decimal digits two per byte
 * (BCD) and back.
 */
using System;
using System.Linq;
using System.Text;

namespace RepGalrenix
{
    class cFuncoes
    {
        #region Métodos privados
        /// <summary>
        /// Returns entry Posicao of a fixed 256-entry table, so every byte value from 0 to 255 is a
        /// valid index.
        /// </summary>
        private uint NumeroPrimo(byte Posicao)
        {
            uint[] numerosPrimo = new uint[] { 
                101287, 101293, 101323, 101333, 101341, 101347, 101359, 101363, 101377, 101383,  
                101399, 101411, 101419, 101429, 101449, 101467, 101477, 101483, 101489, 101501,  
                101503, 101513, 101527, 101531, 101533, 101537, 101561, 101573, 101581, 101599,  
                101603, 101611, 101627, 101641, 101653, 101663, 101681, 101693, 101701, 101719,  
                101723, 101737, 101741, 101747, 101749, 101771, 101789, 101797, 101807, 101833,  
                101837, 101839, 101863, 101869, 101873, 101879, 101891, 101917, 101921, 101929,  
                101939, 101957, 101963, 101977, 101987, 101999, 102001, 102013, 102019, 102023,  
                102031, 102043, 102059, 102061, 102071, 102077, 102079, 102101, 102103, 102107,  
                102121, 102139, 102149, 102161, 102181, 102191, 102197, 102199, 102203, 102217,  
                102229, 102233, 102241, 102251, 102253, 102259, 102293, 102299, 102301, 102317,  
                102329, 102337, 102359, 102367, 102397, 102407, 102409, 102433, 102437, 102451,  
                102461, 102481, 102497, 102499, 102503, 102523, 102533, 102539, 102547, 102551,  
                102559, 102563, 102587, 102593, 102607, 102611, 102643, 102647, 102653, 102667,  
                102673, 102677, 102679, 102701, 102761, 102763, 102769, 102793, 102797, 102811,  
                102829, 102841, 102859, 102871, 102877, 102881, 102911, 102913, 102929, 102931,  
                102953, 102967, 102983, 103001, 103007, 103043, 103049, 103067, 103069, 103079,  
                103087, 103091, 103093, 103099, 103123, 103141, 103171, 103177, 103183, 103217,  
                103231, 103237, 103289, 103291, 103307, 103319, 103333, 103349, 103357, 103387,  
                103391, 103393, 103399, 103409, 103421, 103423, 103451, 103457, 103471, 103483,  
                103511, 103529, 103549, 103553, 103561, 103567, 103573, 103577, 103583, 103591,  
                103613, 103619, 103643, 103651, 103657, 103669, 103681, 103687, 103699, 103703,  
                103723, 103769, 103787, 103801, 103811, 103813, 103837, 103841, 103843, 103867,  
                103889, 103903, 103913, 103919, 103951, 103963, 103967, 103969, 103979, 103981,  
                103991, 103993, 103997, 104003, 104009, 104021, 104033, 104047, 104053, 104059,  
                104087, 104089, 104107, 104113, 104119, 104123, 104147, 104149, 104161, 104173,  
                104179, 104183, 104207, 104231, 104233, 104239 };
            return numerosPrimo[Posicao];
        }
        #endregion
        #region Métodos públicos
        /// <summary>
        /// XORs the password, reinterpreted as unsigned, with the table entry, and applying it
        /// again with the same Indexador restores the original. Senha 5 with Indexador 0 gives 5 ^
        /// 101287 = 101282. A negative Senha wraps, so -1 becomes 4294967295 before the XOR.
        /// </summary>
        public uint EmbaralharSenha(int Senha, byte Indexador)
        {
            uint Senha_Aux = (uint)Senha;
            uint Senha_Alterada = Senha_Aux ^ this.NumeroPrimo(Indexador);
            return Senha_Alterada;
        }
        /// <summary>
        /// Random.Next(0, 255) excludes its upper bound, so the value lies between 0 and 254.
        /// </summary>
        public byte ByteRandomico()
        {
            try
            {
                Random r = new Random();
                byte valor;
                if (!byte.TryParse(r.Next(0, 255).ToString(), out valor))
                {
                    return 128;
                }
                else
                {
                    return valor;
                }
            }
            catch (Exception)
            {
                return 127;
            }
                
        }
        /// <summary>
        /// The generator is rebuilt from Seed on every call, so repeated calls with the same Seed
        /// return the same byte.
        /// </summary>
        public byte ByteRandomico(int Seed)
        {
            try
            {
                byte valor;
                Random r = new Random(Seed);
                if (!byte.TryParse(r.Next(0, 255).ToString(), out valor))
                {
                    return 128;
                }
                else
                {
                    return valor;
                }
            }
            catch (Exception)
            {
                return 127;
            }
            
        }
        /// <summary>
        /// Picks the conversion by the runtime type name of the boxed number and copies its bytes,
        /// in BitConverter's platform order, into byteArray at Posicao. A byte is widened to Int16
        /// and takes two bytes; Int16 takes two, Int32 and UInt32 four, Int64 eight. On a
        /// little-endian machine Int32 258 writes 02 01 00 00. Any other type, such as UInt16,
        /// throws.
        /// </summary>
        public void CopiarIntParaByteArray(Object numero, byte[] byteArray, int Posicao)
        {
            try
            {
                byte[] vetor = null;
                switch (numero.GetType().Name.ToUpper())
                {
                    case "BYTE":
                        vetor = BitConverter.GetBytes((Int16)(byte)numero);
                        break;
                    case "INT16":
                        vetor = BitConverter.GetBytes((Int16)numero);
                        break;
                    case "INT32":
                        vetor = BitConverter.GetBytes((Int32)numero);
                        break;
                    case "INT64":
                        vetor = BitConverter.GetBytes((Int64)numero);
                        break;
                    case "UINT32":
                        vetor = BitConverter.GetBytes((UInt32)numero);
                        break;
                    default:
                        throw new Exception("Tipo de dados " + numero.GetType().Name + " não suportado!");
                }
                // Throws if byteArray has fewer than vetor.Length slots from Posicao on, and in
                // that case nothing is written.
                Array.Copy(vetor, 0, byteArray, Posicao, vetor.Length);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Copies at most Tamanho characters, stopping early at the end of texto or of byteArray.
        /// Slots it does not reach keep their old values, so "AB" with Tamanho 4 writes two bytes
        /// and leaves the next two untouched.
        /// </summary>
        public void CopiarStringParaByteArray(string texto, int Tamanho, byte[] byteArray, int Posicao)
        {
            try
            {
                for (int i = 0; i < Tamanho; i++)
                {
                    if ((i >= texto.Length) || ((Posicao + i)>=byteArray.Length))
                    {
                        break;
                    }
                    // The cast to byte keeps only the low eight bits of each character code.
                    byteArray[Posicao + i] = (byte)Convert.ToChar(texto.Substring(i, 1));
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Reads at most Tamanho bytes from Posicao, stopping at the first zero byte or the end of
        /// the array, and maps each byte to the char with the same code. The hex bytes 41 42 00 43
        /// give "AB".
        /// </summary>
        public string CopiarByteArrayParaString(byte[] byteArray, int Posicao, int Tamanho)
        {
            StringBuilder texto = new StringBuilder();
            for (int i = Posicao; i < Posicao + Tamanho; i++)
            {
                if (i >= byteArray.Length || byteArray[i] == 0)
                {
                    break;
                }
                texto.Append(((char)byteArray[i]).ToString());
            }
            return texto.ToString();
        }
        public string FormatarDataAAAAMMDD()
        {
            return this.FormatarDataAAAAMMDD(DateTime.Now);
        }
        /// <summary>
        /// A string must be exactly ten characters in DD/MM/AAAA form. Only the length is checked,
        /// and characters 6-9, 3-4 and 0-1 are rearranged, so DD/MM/AAAA becomes AAAAMMDD. A
        /// DateTime is formatted directly; any other type throws.
        /// </summary>
        public string FormatarDataAAAAMMDD(object campo)
        {
            if (campo is string)
            {
                string data = (string)campo;
                if (data.Length != 10)
                {
                    throw new Exception("Data no formato errado! Utilize String no formato DD/MM/AAAA");
                }
                return data.Substring(6, 4) + data.Substring(3, 2) + data.Substring(0, 2);
            }
            else if (campo is DateTime)
            {
                DateTime data = (DateTime)campo;
                // Month and day are zero-padded, while the year is written as is, which gives four
                // digits for years 1000 and later.
                return data.Year.ToString() + data.Month.ToString().PadLeft(2, '0') + data.Day.ToString().PadLeft(2, '0');
            }
            else
            {
                throw new Exception("Tipo da variável informada não reconhecido. Utilize String no formato DD/MM/AAAA ou uma variável do tipo DateTime!");
            }
        }
        /// <summary>
        /// Trims whitespace, then cuts at the first NUL character, so two spaces, AB, a NUL and CD
        /// give AB. Trim does not count NUL as whitespace, so spaces just before the NUL stay.
        /// </summary>
        public string TirarEspacos(string Valor)
        {
            try
            {
                string retorno = Valor.Trim();
                if (retorno.IndexOf('\0') >= 0)
                {
                    retorno = retorno.Substring(0, retorno.IndexOf('\0'));
                }
                return retorno;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Keeps only the characters 0 to 9, so "12.345-6" gives "123456".
        /// </summary>
        public string TirarCaracteresEstranhos(string numero)
        {
            try
            {
                StringBuilder auxiliar = new StringBuilder();
                foreach (char value in numero)
                {
                    if (value >= '0' && value <= '9')
                    {
                        auxiliar.Append(value);
                    }
                }
                return auxiliar.ToString();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Pads the number's decimal text with zeros to Tamanho digits and packs each pair into one
        /// byte, first digit in the high nibble: 1234 with Tamanho 6 becomes 001234, then hex bytes
        /// 00 12 34. A number with more digits than Tamanho keeps only its first Tamanho digits. An
        /// odd Tamanho drops the last digit, and a negative number throws at the minus sign.
        /// </summary>
        public void ConverterInt64ParaBCD(Int64 int64Documento, ref byte[] bcdDocumento, int Tamanho)
        {
            try
            {
                string texto = int64Documento.ToString().PadLeft(Tamanho, '0');
                byte[] aux = new byte[Tamanho];
                for (int i = 0; i < Tamanho; i++)
                {
                    aux[i] = byte.Parse(texto.Substring(i, 1));
                }
                bcdDocumento = new byte[Tamanho / 2];
                int valor = 0;
                for (int i = 0; i < (Tamanho / 2); i++)
                {
                    // Each byte is at most 9 * 16 + 9 = 153, so the value always fits.
                    valor = aux[i * 2] * 16 + aux[(i * 2) + 1];
                    bcdDocumento[i] = byte.Parse(valor.ToString());
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Reverses ConverterInt64ParaBCD: each byte from Posicao yields its high nibble, then its
        /// low nibble, as decimal digits, and the joined text is parsed. Hex bytes 00 12 34 give
        /// 001234, which is 1234. Up to nine bytes (eighteen digits) always fit in Int64; more can
        /// overflow and throw.
        /// </summary>
        public void ConverterBCDParaInt64(byte[] bcdDocumento, byte Posicao, byte Tamanho, ref Int64 int64Documento)
        {
            try
            {
                StringBuilder texto = new StringBuilder();
                for (int i = Posicao; i < Posicao+Tamanho; i++)
                {
                    int valor = bcdDocumento[i];
                    texto.Append(valor / 16);
                    texto.Append(valor % 16);
                }
                int64Documento = Int64.Parse(texto.ToString());
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
