-- Banco do PrisaZa (MariaDB). Carregar como root: mysql < 002_PrisaZa/banco/miviTro.sql
-- miviTro: banco mestre com os contratos; cada contrato aponta (coluna banco) para o seu próprio banco.
CREATE DATABASE IF NOT EXISTS miviTro;
CREATE TABLE IF NOT EXISTS miviTro.cadcliente (
  id INT AUTO_INCREMENT PRIMARY KEY,
  nome VARCHAR(150), cnpj_cpf VARCHAR(30), email VARCHAR(150) NOT NULL UNIQUE, senha VARCHAR(100) NOT NULL,
  banco VARCHAR(64) NOT NULL, habilitado TINYINT(1) NOT NULL DEFAULT 1
);

-- Banco de um contrato (o do exemplo abaixo: mivitro_cliente1). Para outro contrato, repetir com o nome dele.
CREATE DATABASE IF NOT EXISTS mivitro_cliente1;
USE mivitro_cliente1;
CREATE TABLE IF NOT EXISTS cadusuario (
  id INT AUTO_INCREMENT PRIMARY KEY,
  assinatura VARCHAR(100) NOT NULL UNIQUE, descricao VARCHAR(150), nome VARCHAR(100), senha VARCHAR(100), grupo VARCHAR(100),
  id_cadgrupo INT NOT NULL DEFAULT 0, tipo_adm TINYINT(1) NOT NULL DEFAULT 0, datainstalacao VARCHAR(30), idcliente INT NOT NULL,
  emailcliente VARCHAR(150), senhacliente VARCHAR(100), habilitado TINYINT(1) NOT NULL DEFAULT 1, versao VARCHAR(30),
  ultimadataonline VARCHAR(30), ippublico VARCHAR(50), anotacao TEXT, anotacao_manutencao TEXT, anotacao_pendencias TEXT
);
CREATE TABLE IF NOT EXISTS cadusuariomanager (
  id INT AUTO_INCREMENT PRIMARY KEY,
  nome VARCHAR(100) NOT NULL UNIQUE, senha VARCHAR(100) NOT NULL, idcliente INT NOT NULL, email_cliente VARCHAR(150), senha_cliente VARCHAR(100),
  tipo_adm TINYINT(1) NOT NULL DEFAULT 0, habilitado TINYINT(1) NOT NULL DEFAULT 1, data_cadastro VARCHAR(30),
  oneview_monitor TINYINT(1) NOT NULL DEFAULT 0, anotacao TINYINT(1) NOT NULL DEFAULT 0, dashboard TINYINT(1) NOT NULL DEFAULT 0,
  processos TINYINT(1) NOT NULL DEFAULT 0, servicos TINYINT(1) NOT NULL DEFAULT 0, reiniciapc TINYINT(1) NOT NULL DEFAULT 0,
  desligapc TINYINT(1) NOT NULL DEFAULT 0, ti TINYINT(1) NOT NULL DEFAULT 0, explorerremoto TINYINT(1) NOT NULL DEFAULT 0,
  logonfalhaevento TINYINT(1) NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS cadlembrete (
  id INT AUTO_INCREMENT PRIMARY KEY, idcadusuario INT NOT NULL, lembrete TEXT, data_lembrete VARCHAR(30),
  usuario_manager VARCHAR(100), lido TINYINT(1) NOT NULL DEFAULT 0, usuario_leitura VARCHAR(100)
);
CREATE TABLE IF NOT EXISTS cadnotas (
  id INT AUTO_INCREMENT PRIMARY KEY, idcadusuario INT NOT NULL, nota TEXT, usuario_manager VARCHAR(100), data_cadastro VARCHAR(30)
);
CREATE TABLE IF NOT EXISTS cadgrupo (
  id INT AUTO_INCREMENT PRIMARY KEY, nome VARCHAR(100) NOT NULL, usuario_manager VARCHAR(100)
);
CREATE TABLE IF NOT EXISTS cadinformacaoutil (
  id INT AUTO_INCREMENT PRIMARY KEY, idcadusuario INT NOT NULL UNIQUE, dados LONGTEXT
);

-- Usuário do servidor (App.config: usuarioBanco/senhaBanco).
CREATE USER IF NOT EXISTS 'mivitro'@'localhost' IDENTIFIED BY 'mivitro';
GRANT ALL PRIVILEGES ON miviTro.* TO 'mivitro'@'localhost';
GRANT ALL PRIVILEGES ON `mivitro\_cliente%`.* TO 'mivitro'@'localhost';

-- Semente mínima (README): o contrato 1, o manager administrador "admin" e o computador "PC-EXEMPLO".
INSERT IGNORE INTO miviTro.cadcliente (id, nome, cnpj_cpf, email, senha, banco) VALUES
  (1, 'CLIENTE EXEMPLO UM', '11.111.111/0001-11', 'contato@cliente-um.example', 'senha-contrato', 'mivitro_cliente1');
INSERT IGNORE INTO cadusuariomanager (id, nome, senha, idcliente, email_cliente, senha_cliente, tipo_adm, data_cadastro,
  oneview_monitor, anotacao, dashboard, processos, servicos, reiniciapc, desligapc, ti, explorerremoto, logonfalhaevento) VALUES
  (1, 'admin', 'senha-admin', 1, 'contato@cliente-um.example', 'senha-contrato', 1, '01/01/2026 00:00:00', 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
INSERT IGNORE INTO cadusuario (id, assinatura, descricao, nome, senha, grupo, idcliente, emailcliente, senhacliente, versao) VALUES
  (100, 'assinatura-pc-exemplo', 'PC-EXEMPLO', 'pc-exemplo', 'senha-pc', '', 1, 'contato@cliente-um.example', 'senha-contrato', '1.0.0');
