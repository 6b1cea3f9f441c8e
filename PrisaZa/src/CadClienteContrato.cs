using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaZa
{
    /// <summary>
    /// Contrato do servidor: o cadastro de LanriVo.Class com o banco próprio do contrato e as listas
    /// de computadores e managers em memória, que não vão pelo fio.
    /// </summary>
    public class CadClienteContrato : LanriVo.Class.CadClienteContrato
    {
        public string database { get; set; }

        [IgnoreDataMember]
        public Dictionary<int, CadUsuarioLista> listaUsuariosDic { get; set; }

        [IgnoreDataMember]
        public Dictionary<int, CadUsuarioManager> listaUsuarioManagerDic { get; set; }
    }
}
