INSERT INTO Steps (Name) VALUES ('one');
INSERT INTO Missing (Name) VALUES ('fails');
