-- Stand-in for the local database of one backup, which the backup engine (not part of this
-- project) creates. Only the tables and columns that Calbenex.DAL.Backup queries are here.
CREATE TABLE "Remotevolume" (
    "ID" INTEGER PRIMARY KEY,
    "OperationID" INTEGER,
    "Name" TEXT NOT NULL,
    "Type" TEXT NOT NULL,
    "Size" INTEGER,
    "Hash" TEXT,
    "State" TEXT NOT NULL,
    "VerificationCount" INTEGER NOT NULL DEFAULT 0,
    "DeleteGraceTime" INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE "IndexBlockLink" ("IndexVolumeID" INTEGER NOT NULL, "BlockVolumeID" INTEGER NOT NULL);
CREATE TABLE "Fileset" ("ID" INTEGER PRIMARY KEY, "VolumeID" INTEGER NOT NULL);
CREATE TABLE "FilesetEntry" (
    "FilesetID" INTEGER NOT NULL,
    "FileID" INTEGER NOT NULL,
    "Lastmodified" INTEGER NOT NULL,
    PRIMARY KEY ("FilesetID", "FileID")
);
CREATE TABLE "FileLookup" (
    "ID" INTEGER PRIMARY KEY,
    "PrefixID" INTEGER NOT NULL,
    "Path" TEXT NOT NULL,
    "BlocksetID" INTEGER NOT NULL,
    "MetadataID" INTEGER NOT NULL
);
-- Path is kept as FileLookup holds it, without its prefix.
CREATE VIEW "File" AS SELECT "ID", "Path", "BlocksetID", "MetadataID" FROM "FileLookup";
CREATE TABLE "Metadataset" ("ID" INTEGER PRIMARY KEY, "BlocksetID" INTEGER NOT NULL);
CREATE TABLE "Blockset" ("ID" INTEGER PRIMARY KEY, "Length" INTEGER NOT NULL, "FullHash" TEXT NOT NULL);
CREATE TABLE "BlocksetEntry" (
    "BlocksetID" INTEGER NOT NULL,
    "Index" INTEGER NOT NULL,
    "BlockID" INTEGER NOT NULL,
    PRIMARY KEY ("BlocksetID", "Index")
);
CREATE TABLE "BlocklistHash" ("BlocksetID" INTEGER NOT NULL, "Index" INTEGER NOT NULL, "Hash" TEXT NOT NULL);
CREATE TABLE "Block" ("ID" INTEGER PRIMARY KEY, "Hash" TEXT NOT NULL, "Size" INTEGER NOT NULL, "VolumeID" INTEGER NOT NULL);
CREATE TABLE "DeletedBlock" ("ID" INTEGER PRIMARY KEY, "Hash" TEXT NOT NULL, "Size" INTEGER NOT NULL, "VolumeID" INTEGER NOT NULL);
CREATE TABLE "DuplicateBlock" ("BlockID" INTEGER NOT NULL, "VolumeID" INTEGER NOT NULL);
CREATE TABLE "Configuration" ("Key" TEXT NOT NULL, "Value" TEXT NOT NULL);
CREATE TABLE "ChangeJournalData" (
    "ID" INTEGER PRIMARY KEY,
    "FilesetID" INTEGER NOT NULL,
    "VolumeName" TEXT NOT NULL,
    "JournalID" INTEGER NOT NULL,
    "NextUSN" INTEGER NOT NULL,
    "ConfigHash" TEXT NOT NULL
);
