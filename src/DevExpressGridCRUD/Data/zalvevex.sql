-- zalvevex: schema and seed rows for the SQLite files that stand in for zalvevex.mdb (Access) and the
-- zalvevex SQL Server database. Status ids match goldenbase.
CREATE TABLE poolstatus (
    pos_id INTEGER PRIMARY KEY,
    pos_name TEXT,
    pos_show_callback BOOLEAN,
    pos_show_positive BOOLEAN
);
CREATE TABLE users (
    u_id INTEGER PRIMARY KEY,
    u_font INTEGER,
    u_font_name TEXT,
    u_skin TEXT
);

INSERT INTO poolstatus (pos_id, pos_name, pos_show_callback, pos_show_positive) VALUES (1, 'Νέο', 0, 0);
INSERT INTO poolstatus (pos_id, pos_name, pos_show_callback, pos_show_positive) VALUES (2, 'Επανάκληση', 1, 0);
INSERT INTO poolstatus (pos_id, pos_name, pos_show_callback, pos_show_positive) VALUES (3, 'Ενδιαφέρεται', 1, 1);
INSERT INTO poolstatus (pos_id, pos_name, pos_show_callback, pos_show_positive) VALUES (4, 'Θετικό', 0, 1);
INSERT INTO poolstatus (pos_id, pos_name, pos_show_callback, pos_show_positive) VALUES (5, 'Αρνητικό', 0, 0);

INSERT INTO users (u_id, u_font, u_font_name, u_skin) VALUES (1, 9, 'DejaVu Sans', 'Basic');
