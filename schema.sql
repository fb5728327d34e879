-- The site database, in SQLite's syntax, for the stand-ins in stubs/.
create table b_config (id integer primary key, title text, keywords text, description text, address text, tel text, fax text, email text, icp text);
insert into b_config (title, keywords, description, address, tel, fax, email, icp) values ('', '', '', '', '', '', '', '');

create table b_article_categories (id integer primary key, name text, parent integer default 0, root integer default 0, depth integer default 0, link text default '', foldername text default '', purview integer default 0, hidden integer default 0, orderflag integer default 0);

create table b_friends (id integer primary key, l_title text, l_url text, l_logo text default '');

create table d_users (id integer primary key, username text, password text, nickname text, groupid integer default 0);
