-- 站点库：site_info, admin, Sys_Ip_Error 及其表单定义
CREATE TABLE site_info (id INTEGER PRIMARY KEY, title TEXT, key TEXT DEFAULT '', url TEXT, countjs TEXT, lastgen INTEGER DEFAULT 0);
CREATE TABLE admin (id INTEGER PRIMARY KEY, username TEXT, password TEXT, lgtimes INTEGER DEFAULT 0, lastip TEXT, lasttime DATETIME);
CREATE TABLE Sys_Ip_Error (ip TEXT, Errcount INTEGER DEFAULT 0, dtime INTEGER);
CREATE TABLE def_tables (tblname TEXT, Fieldname TEXT, fieldType TEXT, IsIdentity BIT DEFAULT 0, DefValue TEXT);
INSERT INTO site_info (id, title, key, url, countjs, lastgen) VALUES (1, 'FlashV4', '', 'http://localhost/', '', 0);
-- 初始管理员 admin / admin（密码为 SHA1 大写）
INSERT INTO admin (id, username, password, lgtimes) VALUES (1, 'admin', 'D033E22AE348AEB5660FC2140AEC35850C4DA997', 0);
INSERT INTO def_tables VALUES ('site_info', 'id', 'int', 1, NULL);
INSERT INTO def_tables VALUES ('site_info', 'title', 'varchar', 0, NULL);
INSERT INTO def_tables VALUES ('site_info', 'key', 'varchar', 0, NULL);
INSERT INTO def_tables VALUES ('site_info', 'url', 'varchar', 0, NULL);
INSERT INTO def_tables VALUES ('site_info', 'countjs', 'varchar', 0, '');
INSERT INTO def_tables VALUES ('admin', 'id', 'int', 0, NULL);
INSERT INTO def_tables VALUES ('admin', 'username', 'varchar', 0, NULL);
INSERT INTO def_tables VALUES ('admin', 'password', 'varchar', 0, NULL);
INSERT INTO def_tables VALUES ('admin', 'lgtimes', 'int', 0, '0');
