/*
 * Wraps one MariaDB connection, opened by conecta for a named database and released by
 * fechar_conexao. It maps contract, computer, manager, reminder, note, group and machine-info rows
 * onto the PrisaZa types. Every statement goes through Comando, which binds name/value pairs as
 * parameters, and then through Executa, Insere or Consulta. Those catch every error, log it to the
 * console and to ServiceGlobal.listaErrosConexaoBanco, and return -1, 0 or an empty list instead
 * of throwing. Write methods then reread the row by id, so a failed write mostly shows up as a
 * null result.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using MySqlConnector;

namespace PrisaZa
{
    /// <summary>
    /// Acesso ao MariaDB: o banco mestre miviTro (contratos) e o banco de cada contrato. Servidor,
    /// usuário e senha vêm do App.config do servidor.
    /// </summary>
    public class ConexaoBanco
    {
        /// <summary>
        /// Single connection shared by every method. It is null until conecta succeeds and again
        /// after fechar_conexao.
        /// </summary>
        private MySqlConnection conexao;

        public bool conecta(string database)
        {
            // A failed Open or a missing setting is caught below, logged with the database name
            // and reported as false.
            try
            {
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
                {
                    Server = ConfigurationManager.AppSettings["servidorBanco"],
                    UserID = ConfigurationManager.AppSettings["usuarioBanco"],
                    Password = ConfigurationManager.AppSettings["senhaBanco"],
                    Database = database,
                    // Cada comando grava sozinho: a conexão não entra na transação do ambiente (o WCF do Mono abre uma).
                    AutoEnlist = false
                };
                conexao = new MySqlConnection(builder.ConnectionString);
                conexao.Open();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("ConexaoBanco conecta Erro: " + database + " - " + e.Message);
                ServiceGlobal.listaErrosConexaoBanco.Add("ConexaoBanco conecta Error: " + database + " - " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Dispose closes the connection, and clearing the field makes a second call do nothing.
        /// </summary>
        public void fechar_conexao()
        {
            conexao?.Dispose();
            conexao = null;
        }

        #region Contratos (banco miviTro)
        /// <summary>
        /// Matches email and password against enabled contract rows and returns the first match. It
        /// returns null when nothing matches or the query fails.
        /// </summary>
        public CadClienteContrato ValidaClienteBanco(string email, string senha)
        {
            return Consulta("SELECT * FROM cadcliente WHERE email = @email AND senha = @senha AND habilitado = 1", LeCliente, "@email", email, "@senha", senha).FirstOrDefault();
        }

        public CadClienteContrato ValidaClienteManager(string email_cliente, string senha_cliente)
        {
            return ValidaClienteBanco(email_cliente, senha_cliente);
        }

        public List<CadClienteContrato> GetListaClientesServer()
        {
            // Lists only enabled contracts, from whichever database conecta opened.
            return Consulta("SELECT * FROM cadcliente WHERE habilitado = 1", LeCliente);
        }
        #endregion

        #region Computadores
        public CadUsuarioServer ValidaUsuario(int idcadusuario, string assinatura, string senha, int idcadcliente, string email_cliente)
        {
            // All five values must match one enabled row. A disabled computer, any mismatch or a
            // failed query yields null.
            return Consulta("SELECT * FROM cadusuario WHERE id = @id AND assinatura = @assinatura AND senha = @senha AND idcliente = @idcliente AND emailcliente = @email AND habilitado = 1",
                LeUsuario<CadUsuarioServer>, "@id", idcadusuario, "@assinatura", assinatura, "@senha", senha, "@idcliente", idcadcliente, "@email", email_cliente).FirstOrDefault();
        }

        // Grava o computador e devolve a linha gravada, para o chamador conferir os dados.
        public CadUsuarioServer insertCadUsuario(CadUsuarioServer cadUsuario)
        {
            // habilitado is written as 1, so a new computer starts enabled. Insere returns the new
            // auto-increment id, or 0 when the insert fails.
            int id = Insere("INSERT INTO cadusuario (assinatura, descricao, nome, senha, grupo, id_cadgrupo, tipo_adm, datainstalacao, idcliente, emailcliente, senhacliente, habilitado, versao, ippublico) " +
                "VALUES (@assinatura, @descricao, @nome, @senha, @grupo, @id_cadgrupo, @tipo_adm, @datainstalacao, @idcliente, @emailcliente, @senhacliente, 1, @versao, @ippublico)",
                "@assinatura", cadUsuario.assinatura, "@descricao", cadUsuario.descricao, "@nome", cadUsuario.nome, "@senha", cadUsuario.senha, "@grupo", cadUsuario.grupo,
                "@id_cadgrupo", cadUsuario.id_cadgrupo, "@tipo_adm", cadUsuario.tipo_adm, "@datainstalacao", cadUsuario.datainstalacao, "@idcliente", cadUsuario.idcliente,
                "@emailcliente", cadUsuario.emailcliente, "@senhacliente", cadUsuario.senhacliente, "@versao", cadUsuario.versao, "@ippublico", cadUsuario.ippublico);
            // An id of 0 or below means nothing was written, so null is returned without a second
            // query.
            if (id <= 0) return null;
            // Rereads the row by its new id, so the caller gets what the table holds, including
            // columns such as the notes that the insert does not set.
            return Consulta("SELECT * FROM cadusuario WHERE id = @id", LeUsuario<CadUsuarioServer>, "@id", id).FirstOrDefault();
        }

        public bool UpdateCadUsuario(int idcadusuario, string descricao, bool habilitado)
        {
            // A result above 0 means the update reached a row. The -1 of a failed command also
            // gives false.
            return Executa("UPDATE cadusuario SET descricao = @descricao, habilitado = @habilitado WHERE id = @id", "@descricao", descricao, "@habilitado", habilitado, "@id", idcadusuario) > 0;
        }

        // Campos nulos da anotação mantêm o valor gravado.
        public bool UpdateCadUusuarioAnotacao(int idcadusuario, CadAnotacao cadAnotacao)
        {
            // COALESCE(@x, column) falls back to the stored value when the parameter is SQL NULL,
            // which is what Comando binds for a C# null.
            return Executa("UPDATE cadusuario SET anotacao = COALESCE(@anotacao, anotacao), anotacao_manutencao = COALESCE(@manutencao, anotacao_manutencao), anotacao_pendencias = COALESCE(@pendencias, anotacao_pendencias) WHERE id = @id",
                "@anotacao", cadAnotacao.anotacao, "@manutencao", cadAnotacao.anotacao_manutencao, "@pendencias", cadAnotacao.anotacao_pendencias, "@id", idcadusuario) > 0;
        }

        public bool UpdateCadUusuarioDataOnline(int idcadusuario, string dataOnline)
        {
            return Executa("UPDATE cadusuario SET ultimadataonline = @data WHERE id = @id", "@data", dataOnline, "@id", idcadusuario) > 0;
        }

        public bool updateCadUsuarioDataIpVersao(int idcadusuario, string dataOnline, string ipPublico, string versao)
        {
            // The date, IP and version are stored as the strings given, with no formatting here.
            return Executa("UPDATE cadusuario SET ultimadataonline = @data, ippublico = @ip, versao = @versao WHERE id = @id", "@data", dataOnline, "@ip", ipPublico, "@versao", versao, "@id", idcadusuario) > 0;
        }

        public List<CadUsuarioLista> GetListaUsuariosServer()
        {
            // Reads every computer row without a filter, as CadUsuarioLista, whose server-only
            // members start unset.
            return Consulta("SELECT * FROM cadusuario", LeUsuario<CadUsuarioLista>);
        }

        // Move os computadores para o grupo indicado em cada item; devolve os que foram gravados.
        public List<CadUsuarioServer> UpdateComputadorGrupoDB(int idcadcliente, string nomeCadusuarioManager, List<CadUsuarioServer> listaCadUsuarioServer)
        {
            List<CadUsuarioServer> listaRetorno = new List<CadUsuarioServer>();
            foreach (CadUsuarioServer cadUsuario in listaCadUsuarioServer)
            {
                // The idcliente condition confines each update to the given contract. Each item is
                // updated by its own command, so a failure part way leaves the earlier items
                // moved, and only items whose update reached a row are returned.
                if (Executa("UPDATE cadusuario SET id_cadgrupo = @grupo WHERE id = @id AND idcliente = @idcliente", "@grupo", cadUsuario.id_cadgrupo, "@id", cadUsuario.id, "@idcliente", idcadcliente) > 0)
                    listaRetorno.Add(cadUsuario);
            }
            return listaRetorno;
        }
        #endregion

        #region Managers
        public CadUsuarioManager ValidaUsuarioManager(string nome_usuario, string senha, string email_cliente, string senha_cliente)
        {
            // A manager matches only when name and password and the contract's email and password
            // all agree. It yields null otherwise.
            return Consulta("SELECT * FROM cadusuariomanager WHERE nome = @nome AND senha = @senha AND email_cliente = @email AND senha_cliente = @senhacliente",
                LeManager<CadUsuarioManager>, "@nome", nome_usuario, "@senha", senha, "@email", email_cliente, "@senhacliente", senha_cliente).FirstOrDefault();
        }

        public List<CadUsuarioManager> GetListaUsuarioManager()
        {
            return Consulta("SELECT * FROM cadusuariomanager", LeManager<CadUsuarioManager>);
        }

        // Só um manager administrador cria (id 0) ou altera managers; devolve a linha gravada. Sem senha
        // (o item veio da lista, que não leva senhas) a alteração mantém a gravada.
        public CadUsuarioManagerSemCallback InsertUpdateCadUsuarioManager(bool tipoAdmSolicitante, CadUsuarioManagerSemCallback m)
        {
            // A caller that is not an admin gets null and nothing is written.
            if (!tipoAdmSolicitante) return null;
            // One name/value array is bound for both statements, with the server's local time as
            // @data in MM/dd/yyyy HH:mm:ss.
            object[] valores = { "@nome", m.nome, "@senha", m.senha, "@idcliente", m.idcliente, "@email", m.email_cliente, "@senhacliente", m.senha_cliente, "@tipo_adm", m.tipo_adm, "@habilitado", m.habilitado,
                "@oneview_monitor", m.oneview_monitor, "@anotacao", m.anotacao, "@dashboard", m.dashboard, "@processos", m.processos, "@servicos", m.servicos, "@reiniciapc", m.reiniciapc,
                "@desligapc", m.desligapc, "@ti", m.ti, "@explorerremoto", m.explorerremoto, "@logonfalhaevento", m.logonfalhaevento, "@id", m.id, "@data", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") };
            // Shared SET list for the twelve flag columns, from tipo_adm to logonfalhaevento, used
            // by both the insert and the update.
            const string campos = "tipo_adm = @tipo_adm, habilitado = @habilitado, oneview_monitor = @oneview_monitor, anotacao = @anotacao, dashboard = @dashboard, processos = @processos, " +
                "servicos = @servicos, reiniciapc = @reiniciapc, desligapc = @desligapc, ti = @ti, explorerremoto = @explorerremoto, logonfalhaevento = @logonfalhaevento";
            int id = m.id;
            // id 0 means a new manager. The insert also sets name, contract credentials, creation
            // date and password, and afterwards the update only ever changes the password and the
            // flags.
            if (id == 0)
                id = Insere("INSERT INTO cadusuariomanager SET nome = @nome, idcliente = @idcliente, email_cliente = @email, senha_cliente = @senhacliente, data_cadastro = @data, senha = @senha, " + campos, valores);
            else if (Executa("UPDATE cadusuariomanager SET senha = COALESCE(@senha, senha), " + campos + " WHERE id = @id", valores) <= 0)
                return null;
            // After a failed insert the id is 0, and the lookup normally finds no row.
            return Consulta("SELECT * FROM cadusuariomanager WHERE id = @id", LeManager<CadUsuarioManagerSemCallback>, "@id", id).FirstOrDefault();
        }
        #endregion

        #region Lembretes, notas e grupos
        // somenteConfirmaLeitura só marca o lembrete como lido por quem confirmou.
        public CadLembrete InsertUpdateCadLembrete(CadLembrete cadLembrete, string nomeCadusuarioManager, bool somenteConfirmaLeitura, string database)
        {
            // The id picks the path: 0 inserts and anything else updates, unless the call only
            // confirms a reading.
            int id = cadLembrete.id;
            if (somenteConfirmaLeitura)
            {
                // Confirming touches only lido and usuario_leitura. A missing row or a failed
                // command gives null.
                if (Executa("UPDATE cadlembrete SET lido = 1, usuario_leitura = @manager WHERE id = @id", "@manager", nomeCadusuarioManager, "@id", id) <= 0) return null;
            }
            else if (id == 0)
                id = Insere("INSERT INTO cadlembrete (idcadusuario, lembrete, data_lembrete, usuario_manager) VALUES (@idcadusuario, @lembrete, @data, @manager)",
                    "@idcadusuario", cadLembrete.idcadusuario, "@lembrete", cadLembrete.lembrete, "@data", cadLembrete.data_lembrete, "@manager", nomeCadusuarioManager);
            else if (Executa("UPDATE cadlembrete SET lembrete = @lembrete, data_lembrete = @data, usuario_manager = @manager WHERE id = @id",
                "@lembrete", cadLembrete.lembrete, "@data", cadLembrete.data_lembrete, "@manager", nomeCadusuarioManager, "@id", id) <= 0) return null;
            // All three paths end by rereading the row, so the result shows the stored state.
            return Consulta("SELECT * FROM cadlembrete WHERE id = @id", LeLembrete, "@id", id).FirstOrDefault();
        }

        public List<CadLembrete> GetListaCadLembrete(int idcadusuario)
        {
            return Consulta("SELECT * FROM cadlembrete WHERE idcadusuario = @id ORDER BY id", LeLembrete, "@id", idcadusuario);
        }

        public CadNotas InsertUpdateCadNotas(CadNotas cadNotas, string nomeCadusuarioManager, string database)
        {
            int id = cadNotas.id;
            // Insert stamps data_cadastro with the server's local time. An update changes only the
            // text and the manager name.
            if (id == 0)
                id = Insere("INSERT INTO cadnotas (idcadusuario, nota, usuario_manager, data_cadastro) VALUES (@idcadusuario, @nota, @manager, @data)",
                    "@idcadusuario", cadNotas.idcadusuario, "@nota", cadNotas.nota, "@manager", nomeCadusuarioManager, "@data", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
            else if (Executa("UPDATE cadnotas SET nota = @nota, usuario_manager = @manager WHERE id = @id", "@nota", cadNotas.nota, "@manager", nomeCadusuarioManager, "@id", id) <= 0)
                return null;
            return Consulta("SELECT * FROM cadnotas WHERE id = @id", LeNotas, "@id", id).FirstOrDefault();
        }

        public List<CadNotas> GetListaCadNotas(int idcadusuario)
        {
            return Consulta("SELECT * FROM cadnotas WHERE idcadusuario = @id ORDER BY id", LeNotas, "@id", idcadusuario);
        }

        public CadGrupo InsertUpdateCadGrupo(CadGrupo cadGrupo, string nomeCadusuarioManager, bool tipoInsert)
        {
            int id = cadGrupo.id;
            // tipoInsert chooses insert whatever cadGrupo.id holds. On update the id must name an
            // existing row, or null is returned.
            if (tipoInsert)
                id = Insere("INSERT INTO cadgrupo (nome, usuario_manager) VALUES (@nome, @manager)", "@nome", cadGrupo.nome, "@manager", nomeCadusuarioManager);
            else if (Executa("UPDATE cadgrupo SET nome = @nome, usuario_manager = @manager WHERE id = @id", "@nome", cadGrupo.nome, "@manager", nomeCadusuarioManager, "@id", id) <= 0)
                return null;
            return Consulta("SELECT * FROM cadgrupo WHERE id = @id", LeGrupo, "@id", id).FirstOrDefault();
        }

        public List<CadGrupo> GetListaCadGrupoDB()
        {
            return Consulta("SELECT * FROM cadgrupo ORDER BY nome", LeGrupo);
        }
        #endregion

        #region Informações da máquina (Util)
        // Uma linha por computador com o Util em JSON; devolve o id da linha.
        public int InsertUpdateUtilInformacao(Util util)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Util));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, util);
                // When the insert hits an existing key, the row's JSON is replaced instead of a
                // second row being added. The write result is not checked.
                Executa("INSERT INTO cadinformacaoutil (idcadusuario, dados) VALUES (@id, @dados) ON DUPLICATE KEY UPDATE dados = @dados", "@id", util.idcadusuario, "@dados", Encoding.UTF8.GetString(stream.ToArray()));
            }
            // The id is read back by idcadusuario rather than from LastInsertedId, so it is found
            // after an update too. The result is 0 when no row exists or the query fails.
            return Consulta("SELECT id FROM cadinformacaoutil WHERE idcadusuario = @id", r => r.GetInt32(0), "@id", util.idcadusuario).FirstOrDefault();
        }

        public Util GetCadInformacaoUtil(int idcadusuario)
        {
            return Consulta("SELECT id, dados FROM cadinformacaoutil WHERE idcadusuario = @id", r =>
            {
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(r.GetString(1))))
                {
                    Util util = (Util)new DataContractJsonSerializer(typeof(Util)).ReadObject(stream);
                    // id is overwritten with the row id from column 0, whatever the stored JSON
                    // holds.
                    util.id = r.GetInt32(0);
                    return util;
                }
            }, "@id", idcadusuario).FirstOrDefault();
        }
        #endregion

        #region Leitura das linhas
        private static CadClienteContrato LeCliente(MySqlDataReader r)
        {
            // The contract's own database name comes from the banco column.
            return new CadClienteContrato { id = r.GetInt32("id"), nome = Texto(r, "nome"), cnpj_cpf = Texto(r, "cnpj_cpf"), email = Texto(r, "email"), senha = Texto(r, "senha"), database = Texto(r, "banco") };
        }

        /// <summary>
        /// Generic, so one column mapping builds both CadUsuarioServer for the wire and
        /// CadUsuarioLista for the server's list.
        /// </summary>
        private static T LeUsuario<T>(MySqlDataReader r) where T : CadUsuarioServer, new()
        {
            return new T
            {
                id = r.GetInt32("id"), assinatura = Texto(r, "assinatura"), descricao = Texto(r, "descricao"), nome = Texto(r, "nome"), senha = Texto(r, "senha"), grupo = Texto(r, "grupo"),
                id_cadgrupo = r.GetInt32("id_cadgrupo"), tipo_adm = r.GetBoolean("tipo_adm"), datainstalacao = Texto(r, "datainstalacao"), idcliente = r.GetInt32("idcliente"),
                emailcliente = Texto(r, "emailcliente"), senhacliente = Texto(r, "senhacliente"), habilitado = r.GetBoolean("habilitado"), versao = Texto(r, "versao"),
                ultimaDataOnline = Texto(r, "ultimadataonline"), ippublico = Texto(r, "ippublico"),
                cadAnotacao = new CadAnotacao { anotacao = Texto(r, "anotacao"), anotacao_manutencao = Texto(r, "anotacao_manutencao"), anotacao_pendencias = Texto(r, "anotacao_pendencias") }
            };
        }

        /// <summary>
        /// The same mapping builds either manager type; the database field is not read from the
        /// row.
        /// </summary>
        private static T LeManager<T>(MySqlDataReader r) where T : CadUsuarioManagerSemCallback, new()
        {
            return new T
            {
                id = r.GetInt32("id"), nome = Texto(r, "nome"), senha = Texto(r, "senha"), idcliente = r.GetInt32("idcliente"), email_cliente = Texto(r, "email_cliente"),
                senha_cliente = Texto(r, "senha_cliente"), tipo_adm = r.GetBoolean("tipo_adm"), habilitado = r.GetBoolean("habilitado"), data_cadastro = Texto(r, "data_cadastro"),
                oneview_monitor = r.GetBoolean("oneview_monitor"), anotacao = r.GetBoolean("anotacao"), dashboard = r.GetBoolean("dashboard"), processos = r.GetBoolean("processos"),
                servicos = r.GetBoolean("servicos"), reiniciapc = r.GetBoolean("reiniciapc"), desligapc = r.GetBoolean("desligapc"), ti = r.GetBoolean("ti"),
                explorerremoto = r.GetBoolean("explorerremoto"), logonfalhaevento = r.GetBoolean("logonfalhaevento")
            };
        }

        private static CadLembrete LeLembrete(MySqlDataReader r)
        {
            return new CadLembrete { id = r.GetInt32("id"), idcadusuario = r.GetInt32("idcadusuario"), lembrete = Texto(r, "lembrete"), data_lembrete = Texto(r, "data_lembrete"),
                usuario_manager = Texto(r, "usuario_manager"), lido = r.GetBoolean("lido"), usuario_leitura = Texto(r, "usuario_leitura") };
        }

        private static CadNotas LeNotas(MySqlDataReader r)
        {
            return new CadNotas { id = r.GetInt32("id"), idcadusuario = r.GetInt32("idcadusuario"), nota = Texto(r, "nota"), usuario_manager = Texto(r, "usuario_manager"), data_cadastro = Texto(r, "data_cadastro") };
        }

        private static CadGrupo LeGrupo(MySqlDataReader r)
        {
            return new CadGrupo { id = r.GetInt32("id"), nome = Texto(r, "nome"), usuario_manager = Texto(r, "usuario_manager") };
        }

        private static string Texto(MySqlDataReader r, string coluna)
        {
            // Looks the column up by name and maps SQL NULL to null instead of calling GetString
            // on it.
            int i = r.GetOrdinal(coluna);
            return r.IsDBNull(i) ? null : r.GetString(i);
        }
        #endregion

        #region Execução
        // parametros: pares nome, valor.
        private MySqlCommand Comando(string sql, object[] parametros)
        {
            MySqlCommand comando = new MySqlCommand(sql, conexao);
            // Even positions are names and odd positions are values. For example, {"@id", 5, "@x"}
            // binds only @id, because the i + 1 bound skips a trailing name.
            for (int i = 0; i + 1 < parametros.Length; i += 2)
                comando.Parameters.AddWithValue((string)parametros[i], parametros[i + 1] ?? DBNull.Value);
            return comando;
        }

        private int Executa(string sql, params object[] parametros)
        {
            try
            {
                // using disposes only the command; the connection stays open for later calls.
                using (MySqlCommand comando = Comando(sql, parametros))
                    return comando.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Console.WriteLine("ConexaoBanco Executa Erro: " + e.Message);
                ServiceGlobal.listaErrosConexaoBanco.Add("ConexaoBanco Executa Error: " + e.Message + " sql: " + sql);
                // -1 marks a failed command, distinct from 0 rows reached. Callers that test for >
                // 0 treat both as failure.
                return -1;
            }
        }

        private int Insere(string sql, params object[] parametros)
        {
            try
            {
                using (MySqlCommand comando = Comando(sql, parametros))
                {
                    comando.ExecuteNonQuery();
                    // LastInsertedId is the auto-increment value of the row just inserted,
                    // narrowed to int.
                    return (int)comando.LastInsertedId;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ConexaoBanco Insere Erro: " + e.Message);
                ServiceGlobal.listaErrosConexaoBanco.Add("ConexaoBanco Insere Error: " + e.Message + " sql: " + sql);
                // 0 stands for a failed insert. Callers use it as a missing id.
                return 0;
            }
        }

        /// <summary>
        /// Maps each row with the given reader function. On error the rows read so far are kept and
        /// returned, so an empty or short list is the only sign of failure.
        /// </summary>
        private List<T> Consulta<T>(string sql, Func<MySqlDataReader, T> le, params object[] parametros)
        {
            List<T> lista = new List<T>();
            try
            {
                using (MySqlCommand comando = Comando(sql, parametros))
                using (MySqlDataReader reader = comando.ExecuteReader())
                {
                    while (reader.Read()) lista.Add(le(reader));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ConexaoBanco Consulta Erro: " + e.Message);
                ServiceGlobal.listaErrosConexaoBanco.Add("ConexaoBanco Consulta Error: " + e.Message + " sql: " + sql);
            }
            return lista;
        }
        #endregion
    }
}
