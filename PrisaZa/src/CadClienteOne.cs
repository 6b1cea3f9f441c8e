/*
 * Plain class without data-contract attributes for the agent's own account. The ids are integers,
 * the two screen switches viewtela and remototela are booleans, and every other field is text.
 */
namespace PrisaZa
{
    // Conta do agente guardada no registro (RegistryMivitroCliente) e usada pelo BraveZa.
    public class CadClienteOne
    {
        public int id { get; set; }
        public string assinatura { get; set; }
        public string descricao { get; set; }
        public string nome { get; set; }
        public string senha { get; set; }
        public string grupo { get; set; }
        public string emailcliente { get; set; }
        public int idcliente { get; set; }
        public string datainstalacao { get; set; }
        public bool viewtela { get; set; }
        public bool remototela { get; set; }
    }
}
