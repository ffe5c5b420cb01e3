-- Stands in for the SQL Server repository's housekeeping procedures (Common.p_GroomRepository and the actions pool,
-- notes/repository-procedures.md §2.11). Conventions: see the top of schema.sql.

-- Purges stale data: instances and databases that no product manages and that were last seen more than
-- @GroomingTime days ago, and deleted alerts older than that.
CREATE FUNCTION common.p_groomrepository(groomingtime int DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    cutoff timestamp := (now() AT TIME ZONE 'utc') - make_interval(days => coalesce(groomingtime, 60));
    n int;
BEGIN
    DELETE FROM common.databases d
        WHERE d.utclastseen < cutoff
          AND NOT EXISTS (SELECT 1 FROM common."database-registeredproduct" r WHERE r.databaseid = d.id);
    GET DIAGNOSTICS rowcount = ROW_COUNT;
    DELETE FROM common.instances i
        WHERE i.utclastseen < cutoff
          AND NOT EXISTS (SELECT 1 FROM common."instance-registeredproduct" r WHERE r.instanceid = i.id)
          AND NOT EXISTS (SELECT 1 FROM common.databases d WHERE d.instanceid = i.id);
    GET DIAGNOSTICS n = ROW_COUNT;
    rowcount := rowcount + n;
    DELETE FROM common.alerts a WHERE a.isdeleted AND a.lastactivetime < cutoff;
    GET DIAGNOSTICS n = ROW_COUNT;
    rowcount := rowcount + n;
END $$;

-- Called with the properties of FilePathParameter<string> as parameters (the path as @FilePath).
CREATE FUNCTION common.p_adddeletefilelater(filepath text DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.actionspool (actiontype, filepath)
        SELECT 'DELETE_FILE', filepath
        WHERE filepath IS NOT NULL
          AND NOT EXISTS (SELECT 1 FROM common.actionspool a WHERE a.actiontype = 'DELETE_FILE' AND a.filepath = filepath);
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

CREATE FUNCTION common.p_getdeletefilepathsfromactionspool() RETURNS TABLE ("FilePath" text)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT a.filepath FROM common.actionspool a WHERE a.actiontype = 'DELETE_FILE' ORDER BY a.id;
END $$;

CREATE FUNCTION common.p_removedeletefilelater(filepath text DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.actionspool a WHERE a.actiontype = 'DELETE_FILE' AND a.filepath = filepath;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;
