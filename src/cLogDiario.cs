using System;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace RepGalrenix
{
  class cLogDiario
  {
    private string _nomeArquivo = "";

    public cLogDiario(string NomeArquivo)
    {
        _nomeArquivo = NomeArquivo;
        // The date is fixed when the instance is created, so a long-lived instance keeps writing
        // to the file named for its creation day. For example, "RepGalrenix.log" becomes
        // "RepGalrenix_AAAAMMDD.log".
        _nomeArquivo = this.DefinirNomeArquivo();
    }

    private string MontarRegistro(string Mensagem)
    {
        // Frame 0 is this method and frame 1 is Adicionar. Frame 2 is the code that called
        // Adicionar, and that is the name logged.
        StackFrame sf = new StackFrame( 2 );

        StringBuilder registro = new StringBuilder();
        registro.Append(DateTime.Now.ToLongTimeString());
        registro.Append(" - ");
        registro.Append(sf.GetMethod().Name);
        registro.Append(" - ");
        registro.Append(Mensagem);

        return registro.ToString(); 
    }

    public void Adicionar(string Mensagem)
    {
        string registro = this.MontarRegistro(Mensagem);

        GravarEmArquivo(registro);

      }

    private string DefinirNomeArquivo()
    {
        string nome = Path.GetFileNameWithoutExtension(_nomeArquivo); //RepGalrenix
        string ext    = Path.GetExtension(_nomeArquivo); //.log
        string arquivo = nome + "_" + (new cFuncoes().FormatarDataAAAAMMDD()) + ext;

        return arquivo;//RepGalrenix_AAAAMMDD.log
    }

    private void GravarEmArquivo(string Registro)
    {
        StreamWriter arquivo = null;
        try
        {
          // Each entry opens, appends to and closes the file, so nothing stays open between calls.
          // Code page 28591 is ISO-8859-1.
          arquivo = new StreamWriter(_nomeArquivo, true, Encoding.GetEncoding(28591));
          arquivo.WriteLine(Registro);
          arquivo.Close();
        }
        catch (Exception)
        { 
            //sem outro jeito de gerar log de erro
            if (arquivo != null) { try { arquivo.Close(); } catch (Exception) { } }
        }
    }
  }
}
