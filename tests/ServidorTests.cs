using PrisaZa;
using Xunit;

namespace Tests
{
    [Collection("Servidor")]
    public class ServidorTests
    {
        [Fact]
        public void ValidaDadosCliente_contrato_encontrado_e_senha_errada()
        {
            Retornos r = new Retornos();
            IService service = Canais.Abre<IService>(r, "enderecoService");
            service.ValidaDadosCliente("contato@cliente-um.example", "senha-contrato");
            CadClienteContrato c = r.Espera<CadClienteContrato>("ValidaDadosClienteReturn");
            Assert.Equal(1, c.id);
            Assert.Equal("mivitro_cliente1", c.database);
            service.ValidaDadosCliente("contato@cliente-um.example", "errada");
            Assert.Equal(0, r.Espera<CadClienteContrato>("ValidaDadosClienteReturn").id);
        }
    }
}
