-- The record of each uploaded document, written by UploadHttpHandler.SaveInDataBase through
-- MSSQLHelper's DMConnectionString, in PostgreSQL's dialect (it runs behind stubs/SqlServer).

CREATE TABLE tbl_documents (
    DocumentID serial PRIMARY KEY,
    UploadCategory varchar(50),
    UploadCategoryID varchar(50),
    FileName varchar(255) NOT NULL,
    FinalPath varchar(1000) NOT NULL,
    Description varchar(1000),
    ContentType varchar(100),
    UploadDate timestamp NOT NULL DEFAULT now()
);

CREATE FUNCTION iDocument(UploadCategory varchar, UploadCategoryID varchar, FileName varchar, FinalPath varchar,
                          Description varchar, ContentType varchar) RETURNS void
LANGUAGE sql AS $$
    INSERT INTO tbl_documents (UploadCategory, UploadCategoryID, FileName, FinalPath, Description, ContentType)
    VALUES (iDocument.UploadCategory, iDocument.UploadCategoryID, iDocument.FileName, iDocument.FinalPath,
            iDocument.Description, iDocument.ContentType)
$$;
