-- The server database. No numbered migration script exists, so version 0 is the newest.
CREATE TABLE "Version" (
    "ID" INTEGER PRIMARY KEY,
    "Version" INTEGER NOT NULL
);

CREATE TABLE "Backup" (
    "ID" INTEGER PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "Description" TEXT,
    "Tags" TEXT,
    "TargetURL" TEXT NOT NULL,
    "DBPath" TEXT,
    "Enabled" INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE "Schedule" (
    "ID" INTEGER PRIMARY KEY,
    "Tags" TEXT,
    "Time" INTEGER NOT NULL,
    "Repeat" TEXT,
    "LastRun" INTEGER NOT NULL,
    "Rule" TEXT
);

CREATE TABLE "Source" (
    "BackupID" INTEGER NOT NULL,
    "Path" TEXT NOT NULL
);

CREATE TABLE "Filter" (
    "ID" INTEGER PRIMARY KEY,
    "BackupID" INTEGER NOT NULL,
    "Order" INTEGER NOT NULL,
    "Include" INTEGER NOT NULL,
    "Expression" TEXT NOT NULL
);

CREATE TABLE "Option" (
    "BackupID" INTEGER NOT NULL,
    "Filter" TEXT,
    "Name" TEXT NOT NULL,
    "Value" TEXT
);

CREATE TABLE "Metadata" (
    "BackupID" INTEGER NOT NULL,
    "Name" TEXT NOT NULL,
    "Value" TEXT
);

CREATE TABLE "Alert" (
    "BackupID" INTEGER NOT NULL,
    "Recipient" TEXT,
    "TriggerLevels" TEXT
);

CREATE TABLE "Notification" (
    "ID" INTEGER PRIMARY KEY,
    "Type" TEXT NOT NULL,
    "Title" TEXT,
    "Message" TEXT,
    "Exception" TEXT,
    "BackupID" TEXT,
    "Action" TEXT,
    "Timestamp" INTEGER NOT NULL,
    "LogEntryID" TEXT,
    "MessageID" TEXT,
    "MessageLogTag" TEXT,
    "HasBeenSeen" INTEGER NOT NULL DEFAULT 0,
    "IsArchieved" INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE "ErrorLog" (
    "BackupID" INTEGER,
    "Message" TEXT NOT NULL,
    "Exception" TEXT,
    "Timestamp" TEXT NOT NULL
);

INSERT INTO "Version" ("Version") VALUES (0);
