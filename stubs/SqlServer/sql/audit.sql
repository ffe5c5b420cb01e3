-- Stands in for the SQL Server repository's audit procedure (Common.p_AddAuditLog, notes/repository-procedures.md §2.5).
-- Conventions: see the top of schema.sql.

-- @AuditLogXML: <AuditLogs><AuditLog>[<UserID>..][<UserName>..][<Changes>..][<TagID>..][<TagName>..][<TagDescription>..]
-- [<TagProductID>..][<SourceProductID>..][<InstanceID>..][<DatabaseID>..][<Exception>..]</AuditLog>...</AuditLogs>,
-- every element optional; TagID may be a comma-separated list. One audit row per <AuditLog>.
CREATE FUNCTION common.p_addauditlog(auditlogxml text, OUT rowcount int)
LANGUAGE plpgsql AS $$
DECLARE
    x xml;
BEGIN
    PERFORM common.f_xmlitems(auditlogxml, '/AuditLogs/AuditLog');   -- validates the XML
    rowcount := 0;
    IF auditlogxml IS NULL OR btrim(auditlogxml) = '' THEN RETURN; END IF;
    x := xmlparse(document auditlogxml);
    INSERT INTO common.auditlog (userid, username, changes, tagid, tagname, tagdescription, tagproductid,
                                 sourceproductid, instanceid, databaseid, exception)
        SELECT nullif(btrim(t.userid), '')::int, t.username, t.changes, nullif(t.tagid, ''), t.tagname, t.tagdescription,
               nullif(btrim(t.tagproductid), '')::int, nullif(btrim(t.sourceproductid), '')::int,
               nullif(btrim(t.instanceid), '')::int, nullif(btrim(t.databaseid), '')::int, t.exception
        FROM XMLTABLE('/AuditLogs/AuditLog' PASSING x COLUMNS
                      userid text PATH 'UserID', username text PATH 'UserName', changes text PATH 'Changes',
                      tagid text PATH 'TagID', tagname text PATH 'TagName', tagdescription text PATH 'TagDescription',
                      tagproductid text PATH 'TagProductID', sourceproductid text PATH 'SourceProductID',
                      instanceid text PATH 'InstanceID', databaseid text PATH 'DatabaseID',
                      exception text PATH 'Exception') t;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;
