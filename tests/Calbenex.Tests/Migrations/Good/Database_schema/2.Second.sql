INSERT INTO Steps (Name) VALUES ('two');
