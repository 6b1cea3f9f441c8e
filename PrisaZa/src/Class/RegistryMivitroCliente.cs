using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;

namespace PrisaZa.Class
{
    /// <summary>
    /// Keeps the client account and screen-sharing settings under HKLM\SOFTWARE\MiviTro
    /// Tecnology\MiviTro, split into Account and Configura subkeys. Writing under HKLM needs
    /// administrative rights; most methods catch the resulting exception and log it instead of
    /// throwing.
    /// </summary>
    public class RegistryMivitroCliente
    {
        /// <summary>
        /// Seeds every expected value without overwriting existing ones. Account fields start as
        /// empty strings, and viewtela and remototela start as "true". Running it again changes
        /// nothing that is already set.
        /// </summary>
        public static void RegistrarMiviTroClienteRegedit()
        {
            try
            {
                RegistryKey regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro", true);
                // CreateSubKey's returned key is closed and the key is reopened with write
                // access. If it is still null, the block that depends on it is skipped.
                if (regOne == null)
                {
                    Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro")?.Close();
                    regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro", true);
                }
                regOne?.Close();

                RegistryKey regAccount = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account", true);
                if (regAccount == null)
                {
                    Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account")?.Close();
                    regAccount = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account", true);
                }

                // A null key here means creation failed silently. The Account values are then
                // skipped, but Configura is still attempted.
                if (regAccount != null)
                {
                    var id = regAccount.GetValue("id");
                    // Only a missing value is filled in. An existing empty string counts as
                    // present and is kept.
                    if (id == null) regAccount.SetValue("id", "", RegistryValueKind.String);

                    var assinatura = regAccount.GetValue("assinatura");
                    if (assinatura == null) regAccount.SetValue("assinatura", "", RegistryValueKind.String);

                    var descricao = regAccount.GetValue("descricao");
                    if (descricao == null) regAccount.SetValue("descricao", "", RegistryValueKind.String);

                    var nome = regAccount.GetValue("nome");
                    if (nome == null) regAccount.SetValue("nome", "", RegistryValueKind.String);

                    var senha = regAccount.GetValue("senha");
                    if (senha == null) regAccount.SetValue("senha", "", RegistryValueKind.String);

                    var grupo = regAccount.GetValue("grupo");
                    if (grupo == null) regAccount.SetValue("grupo", "", RegistryValueKind.String);

                    var emailcliente = regAccount.GetValue("emailcliente");
                    if (emailcliente == null) regAccount.SetValue("emailcliente", "", RegistryValueKind.String);

                    var idcliente = regAccount.GetValue("idcliente");
                    if (idcliente == null) regAccount.SetValue("idcliente", "", RegistryValueKind.String);

                    var datainstalacao = regAccount.GetValue("datainstalacao");
                    if (datainstalacao == null) regAccount.SetValue("datainstalacao", "", RegistryValueKind.String);

                    regAccount.Close();
                }

                RegistryKey regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                if (regConfigura == null)
                {
                    Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura")?.Close();
                    regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                }

                if (regConfigura != null)
                {
                    var viewtela = regConfigura.GetValue("viewtela");
                    if (viewtela == null) regConfigura.SetValue("viewtela", "true", RegistryValueKind.String);

                    var remototela = regConfigura.GetValue("remototela");
                    if (remototela == null) regConfigura.SetValue("remototela", "true", RegistryValueKind.String);

                    regConfigura.Close();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("BraveZaService RegistryMivitroCliente registrarManagerRegedit Erro - " + e.StackTrace);
                // A failure partway through leaves the values written so far in place. The log
                // file goes next to the executable, not the working directory, because a service's
                // working directory is usually the system folder.
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogPrisaZaRegisterErro.log", "RegistryMivitroCliente RegistrarMiviTroClienteRegedit error: " + e.Message + Environment.NewLine + " stack: " + e.StackTrace + Environment.NewLine);
            }
        }

        /// <summary>
        /// Resets the stored account to empty strings and both screen flags to "true", then removes
        /// the MiviTroCenter auto-start entry. Keys and values are kept, so later readers find
        /// empty values rather than missing ones.
        /// </summary>
        public static void RegistrarMiviTroClienteClearDados()
        {
            try
            {
                RegistryKey regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro", true);
                if (regOne == null)
                {
                    Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro")?.Close();
                    regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro", true);
                }
                regOne?.Close();

                RegistryKey regAccount = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account", true);
                if (regAccount == null)
                {
                    Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account")?.Close();
                    regAccount = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account", true);
                }

                if (regAccount != null)
                {
                    // Every field is overwritten unconditionally.
                    regAccount.SetValue("id", "", RegistryValueKind.String);
                    regAccount.SetValue("assinatura", "", RegistryValueKind.String);
                    regAccount.SetValue("descricao", "", RegistryValueKind.String);
                    regAccount.SetValue("nome", "", RegistryValueKind.String);
                    regAccount.SetValue("senha", "", RegistryValueKind.String);
                    regAccount.SetValue("grupo", "", RegistryValueKind.String);
                    regAccount.SetValue("emailcliente", "", RegistryValueKind.String);
                    regAccount.SetValue("idcliente", "", RegistryValueKind.String);
                    regAccount.SetValue("datainstalacao", "", RegistryValueKind.String);

                    regAccount.Close();
                }

                RegistryKey regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                if (regConfigura == null)
                {
                    Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura")?.Close();
                    regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                }

                if (regConfigura != null)
                {
                    regConfigura.SetValue("viewtela", "true", RegistryValueKind.String);
                    regConfigura.SetValue("remototela", "true", RegistryValueKind.String);

                    regConfigura.Close();
                }

                RegistryKey regRun = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (regRun != null)
                {
                    // Passing false means an absent entry is not an error, so clearing twice does
                    // not throw.
                    regRun.DeleteValue("MiviTroCenter", false);
                    regRun.Close();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("BraveZaService RegistryMivitroCliente RegistrarMiviTroClienteClearDados Erro - " + e.StackTrace);
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogPrisaZaRegisterErro.log", "RegistryMivitroCliente RegistrarMiviTroClienteClearDados error: " + e.Message + Environment.NewLine + " stack: " + e.StackTrace + Environment.NewLine);
            }
        }

        /// <summary>
        /// Always returns an object and never throws. Missing keys, missing values or unreadable
        /// data leave the matching fields at their defaults.
        /// </summary>
        public static CadClienteOne GetDadosMiviTroRegister()
        {
            CadClienteOne cadClienteOne = new CadClienteOne();

            try
            {
                // The Account and Configura reads have separate silent catches, so a bad account
                // value does not stop the screen flags from loading.
                try
                {
                    using (RegistryKey regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account", false))
                    {
                        if (regOne != null)
                        {
                            var id = regOne.GetValue("id");
                            if (id != null)
                            {
                                // An empty id string, such as one left by the seeding or clearing
                                // methods, means no id and leaves the default. Text that is not
                                // numeric throws from Convert.ToInt32, and the silent catch then
                                // skips every Account field after it.
                                if (!string.IsNullOrEmpty(id.ToString()))
                                {
                                    cadClienteOne.id = Convert.ToInt32(regOne.GetValue("id"));
                                }
                            }

                            var assinatura = regOne.GetValue("assinatura");
                            if (assinatura != null) cadClienteOne.assinatura = assinatura.ToString();

                            var descricao = regOne.GetValue("descricao");
                            if (descricao != null) cadClienteOne.descricao = descricao.ToString();

                            var nome = regOne.GetValue("nome");
                            if (nome != null) cadClienteOne.nome = nome.ToString();

                            var senha = regOne.GetValue("senha");
                            if (senha != null)
                            {
                                // senha is stored encrypted and decrypted on read.
                                // SetDadosMiviTroClienteRegister writes the already-encrypted
                                // form passed in by its caller.
                                cadClienteOne.senha = UtilDiversos.DecryptOne(senha.ToString());
                            }

                            var grupo = regOne.GetValue("grupo");
                            if (grupo != null) cadClienteOne.grupo = grupo.ToString();

                            var emailcliente = regOne.GetValue("emailcliente");
                            if (emailcliente != null) cadClienteOne.emailcliente = emailcliente.ToString();

                            var idcliente = regOne.GetValue("idcliente");
                            if (idcliente != null)
                            {
                                if (!string.IsNullOrEmpty(idcliente.ToString()))
                                {
                                    cadClienteOne.idcliente = Convert.ToInt32(regOne.GetValue("idcliente"));
                                }
                            }

                            var datainstalacao = regOne.GetValue("datainstalacao");
                            if (datainstalacao != null) cadClienteOne.datainstalacao = datainstalacao.ToString();

                            regOne.Close();
                        }
                    }
                }
                catch { }

                try
                {
                    using (RegistryKey regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", false))
                    {
                        if (regConfigura != null)
                        {
                            var viewtela = regConfigura.GetValue("viewtela");
                            if (viewtela != null)
                            {
                                // Values written from a bool are stored as "True" or "False".
                                // bool.TryParse ignores case, so both those and the seeded "true"
                                // parse. Any other text yields false, not the seeded default.
                                if (!string.IsNullOrEmpty(viewtela.ToString()))
                                {
                                    bool.TryParse(viewtela.ToString(), out bool viewtelaAux);
                                    cadClienteOne.viewtela = viewtelaAux;
                                }
                            }

                            var remototela = regConfigura.GetValue("remototela");
                            if (remototela != null)
                            {
                                if (!string.IsNullOrEmpty(remototela.ToString()))
                                {
                                    bool.TryParse(remototela.ToString(), out bool remototelaAux);
                                    cadClienteOne.remototela = remototelaAux;
                                }
                            }

                            regConfigura.Close();
                        }
                    }
                }
                catch { }
            }
            catch (Exception e)
            {
                Console.WriteLine("PrisaZa RegistryMivitroCliente GetDadosMiviTroRegister Erro: " + e.StackTrace);
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogPrisaZaRegisterErro.log", "RegistryMivitroCliente GetDadosMiviTroRegister error: " + e.Message + Environment.NewLine + " stack: " + e.StackTrace + Environment.NewLine);
            }

            return cadClienteOne;
        }

        /// <summary>
        /// Reads the same fields from SOFTWARE\MiviTro instead of SOFTWARE\MiviTro
        /// Tecnology\MiviTro. Unlike the method above, it has one catch for everything, so any
        /// failure skips all later fields and is logged.
        /// </summary>
        public static CadClienteOne GetDadosMiviTroRegisterAnterior()
        {
            CadClienteOne cadClienteOne = new CadClienteOne();

            try
            {
                // Opens the key writable even though it only reads. Without write access the open
                // throws and the whole read falls back to defaults.
                using (RegistryKey regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro\\Account", true))
                {
                    if (regOne != null)
                    {
                        var id = regOne.GetValue("id");
                        if (id != null)
                        {
                            if (!string.IsNullOrEmpty(id.ToString()))
                            {
                                cadClienteOne.id = Convert.ToInt32(regOne.GetValue("id"));
                            }
                        }

                        var assinatura = regOne.GetValue("assinatura");
                        if (assinatura != null) cadClienteOne.assinatura = assinatura.ToString();

                        var descricao = regOne.GetValue("descricao");
                        if (descricao != null) cadClienteOne.descricao = descricao.ToString();

                        var nome = regOne.GetValue("nome");
                        if (nome != null) cadClienteOne.nome = nome.ToString();

                        var senha = regOne.GetValue("senha");
                        if (senha != null)
                        {
                            cadClienteOne.senha = UtilDiversos.DecryptOne(senha.ToString());
                        }

                        var grupo = regOne.GetValue("grupo");
                        if (grupo != null) cadClienteOne.grupo = grupo.ToString();

                        var emailcliente = regOne.GetValue("emailcliente");
                        if (emailcliente != null) cadClienteOne.emailcliente = emailcliente.ToString();

                        var idcliente = regOne.GetValue("idcliente");
                        if (idcliente != null)
                        {
                            if (!string.IsNullOrEmpty(idcliente.ToString()))
                            {
                                cadClienteOne.idcliente = Convert.ToInt32(regOne.GetValue("idcliente"));
                            }
                        }

                        var datainstalacao = regOne.GetValue("datainstalacao");
                        if (datainstalacao != null) cadClienteOne.datainstalacao = datainstalacao.ToString();

                        regOne.Close();
                    }
                }

                using (RegistryKey regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro\\Configura", false))
                {
                    if (regConfigura != null)
                    {
                        var viewtela = regConfigura.GetValue("viewtela");
                        if (viewtela != null)
                        {
                            if (!string.IsNullOrEmpty(viewtela.ToString()))
                            {
                                bool.TryParse(viewtela.ToString(), out bool viewtelaAux);
                                cadClienteOne.viewtela = viewtelaAux;
                            }
                        }

                        var remototela = regConfigura.GetValue("remototela");
                        if (remototela != null)
                        {
                            if (!string.IsNullOrEmpty(remototela.ToString()))
                            {
                                bool.TryParse(remototela.ToString(), out bool remototelaAux);
                                cadClienteOne.remototela = remototelaAux;
                            }
                        }

                        regConfigura.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // The log text names GetDadosMiviTroRegister, so entries from this method look
                // like ones from the method above.
                Console.WriteLine("PrisaZa RegistryMivitroCliente GetDadosMiviTroRegister Erro: " + e.StackTrace);
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogPrisaZaRegisterErro.log", "RegistryMivitroCliente GetDadosMiviTroRegister error: " + e.Message + Environment.NewLine + " stack: " + e.StackTrace + Environment.NewLine);
            }

            return cadClienteOne;
        }

        /// <summary>
        /// Writes only the fields that carry data. A zero id or idcliente and null or empty strings
        /// are skipped, so this method cannot clear a stored value; use
        /// RegistrarMiviTroClienteClearDados for that.
        /// </summary>
        public static void SetDadosMiviTroClienteRegister(CadClienteOne cadClienteOne, string senhaCrypt)
        {
            try
            {
                if (cadClienteOne != null)
                {
                    RegistryKey regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account", true);
                    if (regOne == null)
                    {
                        Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account")?.Close();
                        regOne = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Account", true);
                    }

                    if (regOne != null)
                    {
                        // Integers are stored as String-kind values, for example id 42 becomes
                        // "42", and are read back with Convert.ToInt32. The text is made here because
                        // Mono's registry refuses a non-string value with the String kind.
                        if (cadClienteOne.id > 0) regOne.SetValue("id", cadClienteOne.id.ToString(), RegistryValueKind.String);
                        if (!string.IsNullOrEmpty(cadClienteOne.assinatura)) regOne.SetValue("assinatura", cadClienteOne.assinatura, RegistryValueKind.String);
                        if (!string.IsNullOrEmpty(cadClienteOne.descricao)) regOne.SetValue("descricao", cadClienteOne.descricao, RegistryValueKind.String);
                        if (!string.IsNullOrEmpty(cadClienteOne.nome)) regOne.SetValue("nome", cadClienteOne.nome, RegistryValueKind.String);
                        // The plain senha only decides whether to write. The stored value is
                        // senhaCrypt, and nothing is written unless both are non-empty.
                        if (!string.IsNullOrEmpty(cadClienteOne.senha) && !string.IsNullOrEmpty(senhaCrypt)) regOne.SetValue("senha", senhaCrypt, RegistryValueKind.String);
                        if (!string.IsNullOrEmpty(cadClienteOne.grupo)) regOne.SetValue("grupo", cadClienteOne.grupo, RegistryValueKind.String);
                        if (!string.IsNullOrEmpty(cadClienteOne.emailcliente)) regOne.SetValue("emailcliente", cadClienteOne.emailcliente, RegistryValueKind.String);
                        if (cadClienteOne.idcliente > 0) regOne.SetValue("idcliente", cadClienteOne.idcliente.ToString(), RegistryValueKind.String);
                        if (!string.IsNullOrEmpty(cadClienteOne.datainstalacao)) regOne.SetValue("datainstalacao", cadClienteOne.datainstalacao, RegistryValueKind.String);

                        regOne.Close();
                    }

                    RegistryKey regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                    if (regConfigura == null)
                    {
                        Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura")?.Close();
                        regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                    }

                    if (regConfigura != null)
                    {
                        // Both flags are always written, even when unset, as "True" or "False"
                        // strings from bool.ToString.
                        regConfigura.SetValue("viewtela", cadClienteOne.viewtela.ToString(), RegistryValueKind.String);
                        regConfigura.SetValue("remototela", cadClienteOne.remototela.ToString(), RegistryValueKind.String);
                        regConfigura.Close();
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("PrisaZa RegistryMivitroCliente SetDadosMiviTroClienteRegister Erro - " + e.StackTrace);
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogPrisaZaRegisterErro.log", "RegistryMivitroCliente SetDadosMiviTroClienteRegister error: " + e.Message + Environment.NewLine + " stack: " + e.StackTrace + Environment.NewLine);
            }
        }

        /// <summary>
        /// Returns true only when the Configura key was opened and both writes finished. Any
        /// exception returns false after logging.
        /// </summary>
        public static bool SetDadosMiviTroClienteConfigura(string viewtela, string remototela)
        {
            // The remototela argument is always replaced, so "true" is stored whatever the caller
            // passes.
            remototela = "true";

            bool atualizado = false;

            try
            {

                RegistryKey regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                if (regConfigura == null)
                {
                    Registry.LocalMachine.CreateSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura")?.Close();
                    regConfigura = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MiviTro Tecnology\\MiviTro\\Configura", true);
                }

                if (regConfigura != null)
                {
                    // A null or empty viewtela leaves the stored value unchanged.
                    if (!string.IsNullOrEmpty(viewtela)) regConfigura.SetValue("viewtela", viewtela, RegistryValueKind.String);
                    if (!string.IsNullOrEmpty(remototela)) regConfigura.SetValue("remototela", remototela, RegistryValueKind.String);
                    regConfigura.Close();
                    atualizado = true;
                }

            }
            catch (Exception e)
            {
                // The console text names SetDadosMiviTroClienteRegister, while the file log names
                // this method.
                Console.WriteLine("PrisaZa RegistryMivitroCliente SetDadosMiviTroClienteRegister Erro - " + e.StackTrace);
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogPrisaZaRegisterErro.log", "RegistryMivitroCliente SetDadosMiviTroClienteConfigura error: " + e.Message + Environment.NewLine + " stack: " + e.StackTrace + Environment.NewLine);
            }

            return atualizado;
        }

        /// <summary>
        /// Adds or replaces the HKLM Run entry name so path launches at user logon. This method has
        /// no try/catch, so access errors from opening or writing the key reach the caller.
        /// </summary>
        public static void RegistrarMivitroRunRegedit(string name, string path)
        {
            RegistryKey regeRun = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (regeRun != null)
            {
                regeRun.SetValue(name, path, RegistryValueKind.String);
                regeRun.Close();
            }
        }

        /// <summary>
        /// Returns false on any failure to read the current identity, so callers cannot tell "not
        /// admin" from "could not check".
        /// </summary>
        public static bool IsUserAdministrator()
        {
            bool isAdmin;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        /// <summary>
        /// Writes the service's restart-on-failure settings only if the service key exists and has
        /// no FailureActions value yet. Settings already there, including ones set through the
        /// Services console, are never overwritten.
        /// </summary>
        public static void SetServiceFailureActions(string serviceName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, true))
                {
                    if (key != null)
                    {
                        object _actions = key.GetValue("FailureActions");
                        if (_actions == null)
                        {
                            // Each of the three failure actions pairs action type 1 (restart) with
                            // a delay of 120000 ms, which is 2 minutes.
                            int restart = 120000;

                            var bytes = new List<byte>();
                            // Builds the binary form the service control manager reads for
                            // FailureActions. The header is zeroed fields followed by the action
                            // count (3) and an offset (20), then one 8-byte type-and-delay pair
                            // per action. The order and sizes must match this layout exactly.
                            bytes.AddRange(new byte[12]);
                            bytes.AddRange(BitConverter.GetBytes(3));
                            bytes.AddRange(BitConverter.GetBytes(20));
                            // The loop count must equal the count written above, or the service
                            // control manager will read past the data or ignore entries.
                            for (int i = 0; i < 3; ++i)
                            {
                                bytes.AddRange(BitConverter.GetBytes(1));
                                bytes.AddRange(BitConverter.GetBytes(restart));
                            }

                            key.SetValue("FailureActions", bytes.ToArray(), RegistryValueKind.Binary);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the console, so on a service with no console they
                // leave no trace.
                Console.WriteLine("RegistryMivitroCliente SetServiceRecoveryOptions Erro - " + e.StackTrace);
            }
        }
    }
}
