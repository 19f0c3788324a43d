-- The agent's log buffer, %SYSTEMROOT%\NetCim\Log\Agent.sdf (a SQLite file, read through the SQL CE stand-in):
-- log4net writes the rows, the buffered log agent reads them by column position and deletes those it sent.
CREATE TABLE LogEntry (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date DATETIME NOT NULL,
    Application TEXT NOT NULL,
    Thread TEXT NOT NULL,
    Level TEXT NOT NULL,
    Logger TEXT NOT NULL,
    Message TEXT NOT NULL,
    Exception TEXT NOT NULL
);
