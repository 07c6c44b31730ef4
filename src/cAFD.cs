/*
 * Turns fixed-width text records into either one delimited string (cListaAFD) or rows of an
 * eleven-column DataTable (cTabAFD), slicing each record at offsets chosen by its type code.
 * Callers run Abrir first, which builds a type-1 header from the caller's text, the period dates
 * and the current clock. They then call GravarRegistro once per record, and finally Fechar, which
 * builds a type-9 trailer from the counts in _qtdTipo, records it like any other record and hands
 * back the result. The base class owns the counts and the header and trailer layouts; each
 * subclass decides where sliced fields go and counts the records it accepts.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

namespace RepGalrenix
{
    abstract class cAFD
    {
        #region Variáveis protegidas
        /// <summary>
        /// Count of accepted records per type code, indexed by TipoReg, with ten slots for codes 0
        /// to 9. Subclasses increment it after each record they keep, including the header and the
        /// trailer, but MontarTrailer reports only the four Defines types.
        /// </summary>
        protected int[] _qtdTipo = new int[10];
        #endregion
        #region Métodos públicos
        public abstract bool GravarRegistro(byte TipoReg, string Registro);
        public abstract bool Fechar(ref DataTable Tabela, ref string Lista);
        /// <summary>
        /// Expects both dates as eight-character AAAAMMDD text and reorders them to DDMMAAAA.
        /// Shorter strings make Substring throw ArgumentOutOfRangeException. The header goes
        /// through the subclass's GravarRegistro as type 1, so it is sliced and counted like any
        /// other record.
        /// </summary>
        public void Abrir(string Cabecalho, string DataInicial, string DataFinal)
        {
            try
            {
                // Takes the day (offset 6, 2 chars), the month (offset 4, 2) and the year (offset
                // 0, 4), so AAAAMMDD becomes DDMMAAAA.
                var Data1 = DataInicial.Substring(6, 2) + DataInicial.Substring(4, 2) + DataInicial.Substring(0, 4);
                var Data2 = DataFinal.Substring(6, 2) + DataFinal.Substring(4, 2) + DataFinal.Substring(0, 4);
                // Type-1 slicing reads up to offset 232, and the header is 38 characters plus
                // Cabecalho. Cabecalho must therefore be exactly 194 characters for the dates to
                // land at offsets 204, 212 and 220 and the clock at 228; shorter text makes the
                // slicing throw.
                this.GravarRegistro(1, this.MontarCabecalho(Cabecalho, Data1, Data2));
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region Métodos protegidos
        /// <summary>
        /// Builds the 46-character trailer: nine 9s, four counts each zero-padded to nine digits,
        /// then a final 9, matching the type-9 slicing in both subclasses. With
        /// _qtdTipo[Defines.TIPO_ALT_EMPREGADOR] at 3, offsets 9 to 17 read 000000003.
        /// </summary>
        protected string MontarTrailer()
        {
            try
            {
                StringBuilder trailer = new StringBuilder();
                trailer.Append("999999999");
                // PadLeft only pads, so a count above 999999999 would come out longer than nine
                // digits and shift every later trailer field.
                trailer.Append(_qtdTipo[Defines.TIPO_ALT_EMPREGADOR].ToString().PadLeft(9, '0'));
                trailer.Append(_qtdTipo[Defines.TIPO_MARCACAO_PONTO].ToString().PadLeft(9, '0'));
                trailer.Append(_qtdTipo[Defines.TIPO_AJUSTE_DATA_HORA].ToString().PadLeft(9, '0'));
                trailer.Append(_qtdTipo[Defines.TIPO_ALT_EMPREGADO].ToString().PadLeft(9, '0'));
                trailer.Append("9");
                return (trailer.ToString());
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Lays out nine zeros, the type digit 1, Cabecalho unchanged, the two already reordered
        /// dates, then the local date and time at the moment of the call.
        /// </summary>
        protected string MontarCabecalho(string Cabecalho, string DataInicial, string DataFinal)
        {
            try
            {
                StringBuilder cabecalho = new StringBuilder();
                DateTime dataatual = DateTime.Now;
                cabecalho.Append("000000000");
                cabecalho.Append("1");
                cabecalho.Append(Cabecalho);
                cabecalho.Append(DataInicial);
                cabecalho.Append(DataFinal);
                // The generation stamp is day, month, four-digit year, hour and minute, twelve
                // characters in all, each part zero-padded so the width stays fixed.
                cabecalho.Append(dataatual.Day.ToString().PadLeft(2, '0'));
                cabecalho.Append(dataatual.Month.ToString().PadLeft(2, '0'));
                cabecalho.Append(dataatual.Year.ToString().PadLeft(4, '0'));
                cabecalho.Append(dataatual.Hour.ToString().PadLeft(2, '0'));
                cabecalho.Append(dataatual.Minute.ToString().PadLeft(2, '0'));
                return cabecalho.ToString();
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }

    /// <summary>
    /// Accumulates all records as one string, with fields joined by _separadorCampo and records
    /// joined by _separadorRegistro.
    /// </summary>
    class cListaAFD : cAFD
    {
        #region Variáveis privadas
        StringBuilder _lista;
        string _separadorCampo;
        string _separadorRegistro;
        #endregion
        #region Métodos públicos
        /// <summary>
        /// An empty argument keeps the default separator: ';' between fields and '|' between
        /// records.
        /// </summary>
        public cListaAFD(string SeparadorCampo, string SeparadorRegistro)
        {
            try
            {
                this._lista = new StringBuilder();
                this._separadorCampo = ";";
                this._separadorRegistro = "|";
                if (SeparadorCampo != "")
                {
                    this._separadorCampo = SeparadorCampo;
                }
                if (SeparadorRegistro != "")
                {
                    this._separadorRegistro = SeparadorRegistro;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Slices Registro at fixed offsets for its type, trims each slice and appends the pieces
        /// to _lista. Registro must reach the last offset of its type, or Substring throws and the
        /// exception reaches the caller.
        /// </summary>
        public override bool GravarRegistro(byte TipoReg, string Registro)
        {
            try
            {
                // A record separator is written only when the list already holds something, so
                // separators appear between records and never at either end.
                if (!_lista.ToString().Equals(""))
                {
                    _lista.Append(_separadorRegistro);
                }
                switch (TipoReg)
                {
                    // Uses the MontarCabecalho layout: fields of 9, 1, 1, 14, 12, 150, 17, 8, 8, 8
                    // and 4 characters, 232 in all. The 194 characters of Cabecalho become the
                    // third through seventh fields.
                    case 1:
                        _lista.Append(Registro.Substring(0, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(9, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(10, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(11, 14).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(25, 12).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(37, 150).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(187, 17).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(204, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(212, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(220, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(228, 4).Trim());
                        break;
                    // Needs 299 characters, cut into nine fields of 9, 1, 8, 4, 1, 14, 12, 150 and
                    // 100 characters.
                    case Defines.TIPO_ALT_EMPREGADOR:
                        _lista.Append(Registro.Substring(0, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(9, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(10, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(18, 4).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(22, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(23, 14).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(37, 12).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(49, 150).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(199, 100).Trim());
                        break;
                    // Needs 34 characters, cut into five fields of 9, 1, 8, 4 and 12 characters.
                    // With the default separator this gives five trimmed values joined by ';'.
                    case Defines.TIPO_MARCACAO_PONTO:
                        _lista.Append(Registro.Substring(0, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(9, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(10, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(18, 4).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(22, 12).Trim());
                        break;
                    // Needs 34 characters, cut into six fields of 9, 1, 8, 4, 8 and 4 characters.
                    case Defines.TIPO_AJUSTE_DATA_HORA:
                        _lista.Append(Registro.Substring(0, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(9, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(10, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(18, 4).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(22, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(30, 4).Trim());
                        break;
                    // Needs 87 characters, cut into seven fields of 9, 1, 8, 4, 1, 12 and 52
                    // characters.
                    case Defines.TIPO_ALT_EMPREGADO:
                        _lista.Append(Registro.Substring(0, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(9, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(10, 8).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(18, 4).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(22, 1).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(23, 12).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(35, 52).Trim());
                        break;
                    // Matches MontarTrailer: a 46-character record cut into fields of 9, 9, 9, 9,
                    // 9 and 1 characters.
                    case 9:
                        _lista.Append(Registro.Substring(0, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(9, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(18, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(27, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(36, 9).Trim());
                        _lista.Append(_separadorCampo);
                        _lista.Append(Registro.Substring(45, 1).Trim());
                        break;
                    // Any other TipoReg is ignored and not counted, and the separator added above is
                    // taken back. This also keeps _qtdTipo from being indexed beyond 9.
                    default:
                        _lista.Length -= (_lista.Length > 0 ? _separadorRegistro.Length : 0);
                        return true;
                }
                // Reached only after the whole record was appended, so a record whose slicing
                // throws is not counted.
                _qtdTipo[TipoReg]++;
                return true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Records a trailer built from the counts as they stand now, then returns the full text
        /// through Lista and leaves Tabela as passed. Any exception, including a slicing error, is
        /// caught and reported as false. Each call appends another trailer.
        /// </summary>
        public override bool Fechar(ref DataTable Tabela, ref string Lista)
        {
            try
            {
                GravarRegistro(9, MontarTrailer());
                Lista = _lista.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Collects records as DataTable rows instead of text, using the same per-type offsets as
    /// cListaAFD.
    /// </summary>
    class cTabAFD : cAFD
    {
        #region Variáveis privadas
        DataTable _tabela;
        #endregion
        #region Métodos públicos
        public cTabAFD()
        {
            try
            {
                // Eleven generic string columns, enough for the header type, which has the most
                // fields; types with fewer fields leave the later columns DBNull.
                _tabela = new System.Data.DataTable();
                _tabela.Columns.Add("campo01", typeof(string));
                _tabela.Columns.Add("campo02", typeof(string));
                _tabela.Columns.Add("campo03", typeof(string));
                _tabela.Columns.Add("campo04", typeof(string));
                _tabela.Columns.Add("campo05", typeof(string));
                _tabela.Columns.Add("campo06", typeof(string));
                _tabela.Columns.Add("campo07", typeof(string));
                _tabela.Columns.Add("campo08", typeof(string));
                _tabela.Columns.Add("campo09", typeof(string));
                _tabela.Columns.Add("campo10", typeof(string));
                _tabela.Columns.Add("campo11", typeof(string));
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The row is created first but added only after every slice for the type succeeds, so a
        /// record that is too short adds no row and is not counted.
        /// </summary>
        public override bool GravarRegistro(byte TipoReg, string Registro)
        {
            try
            {
                var linha = _tabela.NewRow();
                switch (TipoReg)
                {
                    case 1:
                        linha["campo01"] = Registro.Substring(0, 9).Trim();
                        linha["campo02"] = Registro.Substring(9, 1).Trim();
                        linha["campo03"] = Registro.Substring(10, 1).Trim();
                        linha["campo04"] = Registro.Substring(11, 14).Trim();
                        linha["campo05"] = Registro.Substring(25, 12).Trim();
                        linha["campo06"] = Registro.Substring(37, 150).Trim();
                        linha["campo07"] = Registro.Substring(187, 17).Trim();
                        linha["campo08"] = Registro.Substring(204, 8).Trim();
                        linha["campo09"] = Registro.Substring(212, 8).Trim();
                        linha["campo10"] = Registro.Substring(220, 8).Trim();
                        linha["campo11"] = Registro.Substring(228, 4).Trim();
                        break;
                    case Defines.TIPO_ALT_EMPREGADOR:
                        linha["campo01"] = Registro.Substring(0, 9).Trim();
                        linha["campo02"] = Registro.Substring(9, 1).Trim();
                        linha["campo03"] = Registro.Substring(10, 8).Trim();
                        linha["campo04"] = Registro.Substring(18, 4).Trim();
                        linha["campo05"] = Registro.Substring(22, 1).Trim();
                        linha["campo06"] = Registro.Substring(23, 14).Trim();
                        linha["campo07"] = Registro.Substring(37, 12).Trim();
                        linha["campo08"] = Registro.Substring(49, 150).Trim();
                        linha["campo09"] = Registro.Substring(199, 100).Trim();
                        break;
                    case Defines.TIPO_MARCACAO_PONTO:
                        linha["campo01"] = Registro.Substring(0, 9).Trim();
                        linha["campo02"] = Registro.Substring(9, 1).Trim();
                        linha["campo03"] = Registro.Substring(10, 8).Trim();
                        linha["campo04"] = Registro.Substring(18, 4).Trim();
                        linha["campo05"] = Registro.Substring(22, 12).Trim();
                        break;
                    case Defines.TIPO_AJUSTE_DATA_HORA:
                        linha["campo01"] = Registro.Substring(0, 9).Trim();
                        linha["campo02"] = Registro.Substring(9, 1).Trim();
                        linha["campo03"] = Registro.Substring(10, 8).Trim();
                        linha["campo04"] = Registro.Substring(18, 4).Trim();
                        linha["campo05"] = Registro.Substring(22, 8).Trim();
                        linha["campo06"] = Registro.Substring(30, 4).Trim();
                        break;
                    case Defines.TIPO_ALT_EMPREGADO:
                        linha["campo01"] = Registro.Substring(0, 9).Trim();
                        linha["campo02"] = Registro.Substring(9, 1).Trim();
                        linha["campo03"] = Registro.Substring(10, 8).Trim();
                        linha["campo04"] = Registro.Substring(18, 4).Trim();
                        linha["campo05"] = Registro.Substring(22, 1).Trim();
                        linha["campo06"] = Registro.Substring(23, 12).Trim();
                        linha["campo07"] = Registro.Substring(35, 52).Trim();
                        break;
                    case 9:
                        linha["campo01"] = Registro.Substring(0, 9).Trim();
                        linha["campo02"] = Registro.Substring(9, 9).Trim();
                        linha["campo03"] = Registro.Substring(18, 9).Trim();
                        linha["campo04"] = Registro.Substring(27, 9).Trim();
                        linha["campo05"] = Registro.Substring(36, 9).Trim();
                        linha["campo06"] = Registro.Substring(45, 1).Trim();
                        break;
                    // The row created above is dropped, so no row is added and no count changes.
                    default:
                        return true;
                }
                _tabela.Rows.Add(linha);
                _qtdTipo[TipoReg]++;
                return true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Records the trailer, then returns the internal DataTable itself, so rows added later
        /// through this object also appear in the caller's table. Any exception yields false.
        /// </summary>
        public override bool Fechar(ref DataTable Tabela, ref string Lista)
        {
            try
            {
                GravarRegistro(9, MontarTrailer());
                Tabela = _tabela;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
