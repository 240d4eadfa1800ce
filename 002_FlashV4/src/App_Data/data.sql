-- 数据库：flist, category, replays 及其表单定义
CREATE TABLE flist (id INTEGER PRIMARY KEY, kid INTEGER, name TEXT, url TEXT, url1 TEXT, ubb TEXT, keys TEXT, fchar TEXT, dtime DATETIME);
CREATE TABLE category (id INTEGER PRIMARY KEY, name TEXT, odx INTEGER DEFAULT 0, keys TEXT, des TEXT);
CREATE TABLE replays (id INTEGER PRIMARY KEY, pid INTEGER, reid INTEGER DEFAULT 0, uid INTEGER DEFAULT 0, des TEXT, redes TEXT DEFAULT '', ip TEXT, ip1 TEXT, ie TEXT, dtime DATETIME);
CREATE TABLE def_tables (tblname TEXT, Fieldname TEXT, fieldType TEXT, IsIdentity BIT DEFAULT 0, DefValue TEXT);
INSERT INTO def_tables VALUES ('flist', 'id', 'int', 0, NULL);
INSERT INTO def_tables VALUES ('flist', 'kid', 'int', 0, NULL);
INSERT INTO def_tables VALUES ('flist', 'name', 'varchar', 0, NULL);
INSERT INTO def_tables VALUES ('flist', 'ubb', 'text', 0, '');
INSERT INTO def_tables VALUES ('flist', 'url', 'varchar', 0, '');
INSERT INTO def_tables VALUES ('flist', 'url1', 'varchar', 0, '');
INSERT INTO def_tables VALUES ('flist', 'dtime', 'datetime', 0, 'datetime(''now'')');
INSERT INTO def_tables VALUES ('category', 'id', 'int', 0, NULL);
INSERT INTO def_tables VALUES ('category', 'name', 'varchar', 0, NULL);
INSERT INTO def_tables VALUES ('category', 'odx', 'int', 0, '0');
INSERT INTO def_tables VALUES ('category', 'keys', 'varchar', 0, '');
INSERT INTO def_tables VALUES ('category', 'des', 'varchar', 0, '');
