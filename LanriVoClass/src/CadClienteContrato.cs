/*
 * Holds client contract records with id, nome, cnpj_cpf, email and senha, and a static method that
 * returns a fixed in-memory list of them.
 */
using System.Collections.Generic;

namespace LanriVo.Class
{
    public class CadClienteContrato
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string cnpj_cpf { get; set; }
        public string email { get; set; }
        public string senha { get; set; }

        /// <summary>
        /// Builds a new list on every call, so a caller that edits it leaves later calls
        /// unaffected. It always holds exactly two entries, both with id 1, so id alone does not
        /// tell them apart.
        /// </summary>
        public static List<CadClienteContrato> getListCadClienteContrato()
        {
            List<CadClienteContrato> list = new List<CadClienteContrato>();
            list.Add(new CadClienteContrato
            {
                id = 1,
                nome = "CLIENTE EXEMPLO UM",
                cnpj_cpf = "11.111.111/0001-11",
                email = "contato@cliente-um.example",
                senha = "SENHA_AQUI"
            });
            list.Add(new CadClienteContrato
            {
                id = 1,
                nome = "CLIENTE EXEMPLO DOIS",
                cnpj_cpf = "00.000.000/0000-00",
                email = "contato@cliente-dois.example",
                senha = "SENHA_AQUI"
            });

            return list;

        }

    }
}
