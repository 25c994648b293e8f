-- Tables of the Teldera data store (SQLiteDataStoreManager runs this on every start).
-- Keys are never reused (autoincrement), so an attachment left by a deleted item or tag never
-- points at a new one.
create table if not exists TelderaItems (
    [Key]         integer primary key autoincrement,
    [ID]          text,
    [Path]        text,
    [Source]      text,
    [Type]        text,
    [Description] text,
    [Person]      text,
    [Date]        datetime,
    [Info]        text,
    [Data]        blob,
    unique ([ID], [Source], [Type])
);

create table if not exists TelderaTags (
    [Id]          integer primary key autoincrement,
    [Name]        text,
    [Description] text
);

create table if not exists TelderaItemTags (
    [ItemId]      integer not null,
    [TagId]       integer not null,
    unique ([ItemId], [TagId]) on conflict ignore
);

create table if not exists UserData (
    [Key]         text primary key,
    [Data]        blob
);
