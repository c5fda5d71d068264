-- goldenbase: schema and seed rows for the SQLite files that stand in for goldenbase.mdb (Access)
-- and the goldenbase SQL Server database. Dates are ISO text "yyyy-MM-dd HH:mm:ss".
CREATE TABLE poolstatus (
    pos_id INTEGER PRIMARY KEY,
    pos_name TEXT,
    pos_show_callback BOOLEAN,
    pos_show_positive BOOLEAN
);
CREATE TABLE poolprojects (
    pop_id INTEGER PRIMARY KEY,
    pop_name TEXT
);
CREATE TABLE poolsublists (
    psl_id INTEGER PRIMARY KEY,
    psl_name TEXT,
    psl_project_id INTEGER
);
CREATE TABLE pooltable (
    pol_id INTEGER PRIMARY KEY,
    pol_mobile TEXT,
    pol_afm TEXT,
    pol_password TEXT,
    pol_comments TEXT,
    pol_color TEXT,
    pol_sector2 INTEGER,
    pol_sector INTEGER,
    pol_sublist INTEGER
);
CREATE TABLE pooltablehistory (
    phi_id INTEGER PRIMARY KEY,
    phi_pooltable_id INTEGER,
    phi_date DATETIME,
    phi_comments TEXT
);
CREATE TABLE Lookup_pooltable_status (
    LPS_POOLTABLE_ID INTEGER,
    LPS_STATUS_ID INTEGER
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

INSERT INTO poolprojects (pop_id, pop_name) VALUES (1, 'Ενέργεια');
INSERT INTO poolprojects (pop_id, pop_name) VALUES (2, 'Τηλεφωνία');
INSERT INTO poolprojects (pop_id, pop_name) VALUES (3, 'Ασφάλειες');

INSERT INTO poolsublists (psl_id, psl_name, psl_project_id) VALUES (1, 'Ρεύμα Οικιακό', 1);
INSERT INTO poolsublists (psl_id, psl_name, psl_project_id) VALUES (2, 'Φυσικό Αέριο', 1);
INSERT INTO poolsublists (psl_id, psl_name, psl_project_id) VALUES (3, 'Κινητή', 2);
INSERT INTO poolsublists (psl_id, psl_name, psl_project_id) VALUES (4, 'Σταθερή', 2);
INSERT INTO poolsublists (psl_id, psl_name, psl_project_id) VALUES (5, 'Αυτοκίνητο', 3);
INSERT INTO poolsublists (psl_id, psl_name, psl_project_id) VALUES (6, 'Κατοικία', 3);

INSERT INTO pooltable (pol_id, pol_mobile, pol_afm, pol_password, pol_comments, pol_color, pol_sector2, pol_sector, pol_sublist)
    VALUES (1, '6912345678', '123456783', 'alpha1', 'Πρώτη επαφή.', '#FF8080', 3, 1, 1);
INSERT INTO pooltable (pol_id, pol_mobile, pol_afm, pol_password, pol_comments, pol_color, pol_sector2, pol_sector, pol_sublist)
    VALUES (2, '6944556677', '094259216', 'beta22', 'Θέλει προσφορά.
Καλέστε το απόγευμα.', '#80C0FF', 4, 2, 3);
INSERT INTO pooltable (pol_id, pol_mobile, pol_afm, pol_password, pol_comments, pol_color, pol_sector2, pol_sector, pol_sublist)
    VALUES (3, '6977001122', '998877666', 'gamma3', 'Υπάρχων πελάτης.', '#90EE90', 3, 2, 4);
INSERT INTO pooltable (pol_id, pol_mobile, pol_afm, pol_password, pol_comments, pol_color, pol_sector2, pol_sector, pol_sublist)
    VALUES (4, '2101234567', '045671233', 'delta4', NULL, '#FFD700', NULL, 3, 5);
INSERT INTO pooltable (pol_id, pol_mobile, pol_afm, pol_password, pol_comments, pol_color, pol_sector2, pol_sector, pol_sublist)
    VALUES (5, '6933221100', '800123456', 'epsilon5', 'Ζήτησε email.', '#D8BFD8', 4, 1, 2);
INSERT INTO pooltable (pol_id, pol_mobile, pol_afm, pol_password, pol_comments, pol_color, pol_sector2, pol_sector, pol_sublist)
    VALUES (6, '2310987654', '112233441', 'zeta66', 'Δεν απαντά.', '#C0C0C0', NULL, 3, 6);

INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (1, 1, '2024-03-20 10:15:00', 'Πρώτη κλήση');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (2, 1, '2024-03-25 09:30:00', 'Στάλθηκε προσφορά');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (3, 1, '2024-04-02 16:45:00', 'Επανάκληση');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (4, 2, '2024-03-25 14:00:00', 'Ενδιαφέρον για πακέτο');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (5, 2, '2024-03-28 11:20:00', 'Υπογραφή συμβολαίου');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (6, 3, '2024-02-14 12:00:00', 'Ανανέωση');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (7, 3, '2024-03-26 08:05:00', 'Ερώτηση χρέωσης');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (8, 4, '2024-01-10 13:30:00', 'Πρώτη κλήση');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (9, 4, '2024-01-17 10:00:00', 'Δεν ενδιαφέρεται προς το παρόν');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (10, 5, '2024-03-25 17:40:00', 'Στάλθηκε email');
INSERT INTO pooltablehistory (phi_id, phi_pooltable_id, phi_date, phi_comments) VALUES (11, 5, '2024-03-29 09:10:00', 'Θετική απάντηση');

INSERT INTO Lookup_pooltable_status (LPS_POOLTABLE_ID, LPS_STATUS_ID) VALUES (1, 3);
INSERT INTO Lookup_pooltable_status (LPS_POOLTABLE_ID, LPS_STATUS_ID) VALUES (2, 4);

INSERT INTO users (u_id, u_font, u_font_name, u_skin) VALUES (1, 9, 'DejaVu Sans', 'Basic');
