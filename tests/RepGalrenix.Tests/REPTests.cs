using System;
using RepGalrenix;
using Xunit;

namespace RepGalrenix.Tests
{
    public class REPTests
    {
        [Fact]
        public void CadastrarEmpregado_NomeEmBranco_RetornaFalsoComMotivo()
        {
            REP Rep = new REP();
            Assert.False(Rep.CadastrarEmpregado("127.0.0.1", 1, 0, "12345678901", "", "1", false));
            Assert.Contains("Nome", Rep.ErrorException.Message);
        }
    }
}
