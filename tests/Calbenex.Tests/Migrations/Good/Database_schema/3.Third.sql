{#if db_version >= 2}INSERT INTO Steps (Name) VALUES ('three after two');{#else}INSERT INTO Steps (Name) VALUES ('three first');{#endif}
{#if db_version < 2}INSERT INTO Steps (Name) VALUES ('never');{#endif}
