using System.Data;

namespace RepGalrenix
{
  abstract class cConfiguracoes
  {
    protected bool AdicionarCabecalho;

    public void Abrir(bool AdicionarCabecalho)
    {
      try
      {
        this.AdicionarCabecalho = AdicionarCabecalho;

        // The header record goes through the subclass's GravarRegistro, so it becomes the first
        // line or list entry of the output in use; a table takes no row for it.
        if (this.AdicionarCabecalho) { this.GravarRegistro("3"); } //Configuração separada por ponto e virgula
      }
      catch { throw; }
    }

    public abstract bool GravarRegistro(string Registro);

    public abstract bool Fechar(ref DataTable Tabela, ref string Lista);

  }
}
