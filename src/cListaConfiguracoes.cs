/*
 * Collects configuration records into one delimited string, which Fechar hands back through its
 * Lista argument and leaves Tabela untouched. Each record arrives with its fields split by ';',
 * which GravarRegistro swaps for the chosen field separator, and records are joined by the record
 * separator.
 */
using System;
using System.Text;
using System.Data;

namespace RepGalrenix
{
  class cListaConfiguracoes : cConfiguracoes
  {
    StringBuilder _lista = new StringBuilder();

    string _separadorCampo = ";";
    string _separadorRegistro = "|";

    /// <summary>
    /// Configura separador de campos e de registros
    /// </summary>
    public cListaConfiguracoes(string SeparadorCampo, string SeparadorRegistro)
    {
      try
      {
        // An empty argument keeps the default ';' or '|'.
        if (SeparadorCampo != "") { _separadorCampo = SeparadorCampo; }
        if (SeparadorRegistro != "") { _separadorRegistro = SeparadorRegistro; }
      }
      catch { throw; }
    }
    
      
    public override bool GravarRegistro(string Registro)
    {
        try {
        // A record separator goes before every record except the first, so records "a;1" and "b;2"
        // with the default separators give "a;1|b;2".
        if ( !_lista.ToString().Equals("") )
        {
          _lista.Append(_separadorRegistro);
        }
        _lista.Append(Registro.Replace(";", _separadorCampo));
        
        return true;
      }
      catch {throw;}
    }

    public override bool Fechar(ref DataTable Tabela, ref string Lista)
    {
      try
      {
        Lista = _lista.ToString();
        return true;
      }
      catch (Exception) { return false; } //ignora qquer erro
    }
  }
}
