CREATE TABLE DocumentRevision (
    ID INT NOT NULL PRIMARY KEY,
    DocumentNumber NVARCHAR(50) NOT NULL,
    RevisionNumber NVARCHAR(10) NOT NULL,
    Title NVARCHAR(200) NOT NULL,
    Keywords NVARCHAR(200),
    Status INT NOT NULL);

CREATE TABLE RevisionAttachmentItem (
    ID INT NOT NULL PRIMARY KEY,
    RevisionID INT NOT NULL REFERENCES DocumentRevision (ID),
    IsIndex BIT NOT NULL,
    IsEmbedded BIT NOT NULL,
    DisplayFileName NVARCHAR(260),
    Extension NVARCHAR(10),
    AbsolutePath NVARCHAR(400),
    FileData IMAGE);

CREATE TABLE Person (
    UserName NVARCHAR(50) NOT NULL PRIMARY KEY,
    Password NVARCHAR(50) NOT NULL,
    FullName NVARCHAR(100),
    LoginFailuresRemaining INT);

CREATE TABLE PersonPermission (
    UserName NVARCHAR(50) NOT NULL REFERENCES Person (UserName),
    CommandID INT NOT NULL);
