-- The local tables that LocalDBHelper and LocalQueryGenerator write to. Run once on a new file.
CREATE TABLE Sync (
    Version INTEGER PRIMARY KEY AUTOINCREMENT,
    ActionTable TEXT,
    ActionColumn TEXT,
    ActionValue TEXT,
    Action INTEGER,
    ActionTime INTEGER,
    ActionUserId TEXT,
    ActionUserDeviceId TEXT
);

CREATE TABLE LocalSync (
    ActionTable TEXT,
    ActionColumn TEXT,
    ActionValue TEXT,
    Action INTEGER,
    ActionTime INTEGER
);
