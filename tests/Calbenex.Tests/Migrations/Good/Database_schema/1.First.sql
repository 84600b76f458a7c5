INSERT INTO Steps (Name) VALUES ('one');
