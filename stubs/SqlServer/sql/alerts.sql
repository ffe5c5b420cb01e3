-- Stands in for the SQL Server repository's alert and alert metadata procedures (Common.p_*,
-- notes/repository-procedures.md §2.8, and the dashboard widgets' alert queries). Conventions: see the top of
-- schema.sql; viewer rules and XML helpers in access.sql.
-- An alert is identified by (ProductId, AlertCategory, Metric, Instance, Database, Table), the texts compared
-- case-insensitively; a deleted alert is kept (IsDeleted) until groomed and comes back when created again.
-- Severity is stored as the SeverityEnum description: OK, Info, Warning, Critical.

-- Row shape [A] (and AlertDetails: + ProductName). Texts and links the alert lacks come from the metadata of its
-- product and metric.
CREATE VIEW common.v_alerts AS
SELECT a.id AS "AlertID", a.productid AS "ProductId", a.alertcategory AS "AlertCategory", a.metric AS "Metric",
       a.value AS "Value", a.severity AS "Severity", a.starttime AS "StartTime", a.lastactivetime AS "LastActiveTime",
       a.instance AS "Instance", a.database AS "Database", a."table" AS "Table", a.summary AS "Summary",
       coalesce(nullif(a.message, ''), m.message, '') AS "Message",
       coalesce(nullif(a.preview, ''), m.preview, '') AS "Preview",
       coalesce(nullif(a.pluralmessage, ''), m.pluralmessage, '') AS "PluralMessage",
       coalesce(nullif(a.pluralpreview, ''), m.pluralpreview, '') AS "PluralPreview",
       coalesce(nullif(a.kb, ''), m.kb, '') AS "KB",
       coalesce(nullif(a.linktodetails, ''), m.linktodetails, '') AS "LinkToDetails",
       coalesce(nullif(a.linktodashboard, ''), m.linktodashboard, '') AS "LinkToDashboard",
       rp.name AS "ProductName", a.isdeleted AS "IsDeleted"
FROM common.alerts a
JOIN common.registeredproducts rp ON rp.id = a.productid
LEFT JOIN common.alertsmetadata m ON m.productid = a.productid AND m.metric = a.metric;

-- @alertsXML: <Alerts><Alert><ProductId>n</ProductId><AlertCategory>..</AlertCategory><Metric>..</Metric><Value>..</Value>
-- <Severity>..</Severity><StartTime>yyyy-MM-dd H:mm:ss.fff</StartTime><LastActiveTime>..</LastActiveTime><Instance>..
-- </Instance><Database>..</Database><Table>..</Table><Summary>..</Summary><Message>..</Message><Preview>..</Preview>
-- <PluralMessage>..</PluralMessage><PluralPreview>..</PluralPreview><KB>..</KB><LinkToDetails>..</LinkToDetails>
-- <LinkToDashboard>..</LinkToDashboard></Alert>...</Alerts>; empty or missing elements become ''.
CREATE FUNCTION common.f_alertsxml(doc text)
RETURNS TABLE (productid int, alertcategory text, metric text, value text, severity text, starttime timestamp,
               lastactivetime timestamp, instance text, database text, tbl text, summary text, message text,
               preview text, pluralmessage text, pluralpreview text, kb text, linktodetails text, linktodashboard text)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY
    SELECT common.f_int(x.productid), coalesce(x.alertcategory, ''), coalesce(x.metric, ''), coalesce(x.value, ''),
           coalesce(x.severity, ''), coalesce(common.f_date(x.starttime), now() AT TIME ZONE 'utc'),
           coalesce(common.f_date(x.lastactivetime), common.f_date(x.starttime), now() AT TIME ZONE 'utc'),
           coalesce(x.instance, ''), coalesce(x.database, ''), coalesce(x.tbl, ''), coalesce(x.summary, ''),
           coalesce(x.message, ''), coalesce(x.preview, ''), coalesce(x.pluralmessage, ''), coalesce(x.pluralpreview, ''),
           coalesce(x.kb, ''), coalesce(x.linktodetails, ''), coalesce(x.linktodashboard, '')
    FROM XMLTABLE('/Alerts/Alert' PASSING common.f_xml(doc) COLUMNS
        productid text PATH 'ProductId', alertcategory text PATH 'AlertCategory', metric text PATH 'Metric',
        value text PATH 'Value', severity text PATH 'Severity', starttime text PATH 'StartTime',
        lastactivetime text PATH 'LastActiveTime', instance text PATH 'Instance', database text PATH 'Database',
        tbl text PATH 'Table', summary text PATH 'Summary', message text PATH 'Message', preview text PATH 'Preview',
        pluralmessage text PATH 'PluralMessage', pluralpreview text PATH 'PluralPreview', kb text PATH 'KB',
        linktodetails text PATH 'LinkToDetails', linktodashboard text PATH 'LinkToDashboard') x;
END $$;

-- The stored alert with the identity of the given one (deleted or not), or NULL.
CREATE FUNCTION common.f_findalert(pid int, category text, metric text, instance text, database text, tbl text) RETURNS int
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN (SELECT a.id FROM common.alerts a
            WHERE a.productid = pid AND lower(a.alertcategory) = lower(category) AND lower(a.metric) = lower(metric)
              AND lower(a.instance) = lower(instance) AND lower(a.database) = lower(database)
              AND lower(a."table") = lower(tbl)
            ORDER BY a.isdeleted, a.id LIMIT 1);
END $$;

-- Adds the alerts, or updates (and un-deletes) the stored ones; returns the ids.
CREATE FUNCTION common.f_storealerts(doc text) RETURNS int[]
LANGUAGE plpgsql AS $$
DECLARE
    x record;
    aid int;
    ids int[] := '{}';
BEGIN
    FOR x IN SELECT * FROM common.f_alertsxml(doc) LOOP
        aid := common.f_findalert(x.productid, x.alertcategory, x.metric, x.instance, x.database, x.tbl);
        IF aid IS NULL THEN
            INSERT INTO common.alerts AS a (productid, alertcategory, metric, value, severity, starttime, lastactivetime,
                                            instance, database, "table", summary, message, preview, pluralmessage,
                                            pluralpreview, kb, linktodetails, linktodashboard)
                VALUES (x.productid, x.alertcategory, x.metric, x.value, x.severity, x.starttime, x.lastactivetime,
                        x.instance, x.database, x.tbl, x.summary, x.message, x.preview, x.pluralmessage,
                        x.pluralpreview, x.kb, x.linktodetails, x.linktodashboard)
                RETURNING a.id INTO aid;
        ELSE
            UPDATE common.alerts a SET
                value = x.value, severity = x.severity,
                starttime = CASE WHEN a.isdeleted THEN x.starttime ELSE a.starttime END,
                lastactivetime = x.lastactivetime, summary = x.summary, message = x.message, preview = x.preview,
                pluralmessage = x.pluralmessage, pluralpreview = x.pluralpreview, kb = x.kb,
                linktodetails = x.linktodetails, linktodashboard = x.linktodashboard, isdeleted = false
            WHERE a.id = aid;
        END IF;
        ids := ids || aid;
    END LOOP;
    RETURN ids;
END $$;

-- The ids of the stored (not deleted) alerts the XML names; fewer than @alertsCount is an error of class 11.
CREATE FUNCTION common.f_existingalerts(doc text, expected int) RETURNS int[]
LANGUAGE plpgsql STABLE AS $$
DECLARE
    ids int[];
BEGIN
    SELECT coalesce(array_agg(DISTINCT a.id), '{}') INTO ids
    FROM common.f_alertsxml(doc) x
    JOIN common.alerts a ON NOT a.isdeleted AND a.productid = x.productid
        AND lower(a.alertcategory) = lower(x.alertcategory) AND lower(a.metric) = lower(x.metric)
        AND lower(a.instance) = lower(x.instance) AND lower(a.database) = lower(x.database) AND lower(a."table") = lower(x.tbl);
    IF cardinality(ids) < coalesce(expected, 0) THEN
        RAISE EXCEPTION 'Only % of the % alerts exist.', cardinality(ids), expected USING ERRCODE = 'MS011';
    END IF;
    RETURN ids;
END $$;

CREATE FUNCTION common.p_createalerts(alertsxml text DEFAULT NULL) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    PERFORM common.f_storealerts(alertsxml);
END $$;

-- Makes the product's active alerts those of the list: stores them and deletes the product's others. @ProductId 0:
-- the products the list names.
CREATE FUNCTION common.p_updateproductalerts(alertsxml text DEFAULT NULL, productid int DEFAULT NULL) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    kept int[] := common.f_storealerts(alertsxml);
BEGIN
    UPDATE common.alerts a SET isdeleted = true
        WHERE NOT a.isdeleted AND a.id <> ALL (kept)
          AND CASE WHEN coalesce(productid, 0) <> 0 THEN a.productid = productid
                   ELSE a.productid IN (SELECT x.productid FROM common.f_alertsxml(alertsxml) x) END;
END $$;

-- Updates stored alerts (value, severity, last active time, texts); all @alertsCount must exist (else class 11).
CREATE FUNCTION common.p_updatealerts(alertsxml text DEFAULT NULL, alertscount int DEFAULT NULL) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    PERFORM common.f_existingalerts(alertsxml, alertscount);
    PERFORM common.f_storealerts(alertsxml);
END $$;

-- Deletes stored alerts; all @alertsCount must exist (else class 11).
CREATE FUNCTION common.p_deletealerts(alertsxml text DEFAULT NULL, alertscount int DEFAULT NULL) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.alerts a SET isdeleted = true WHERE a.id = ANY (common.f_existingalerts(alertsxml, alertscount));
END $$;

CREATE FUNCTION common.p_clearalertbyproductid(productid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.alerts a SET isdeleted = true WHERE a.productid = productid AND NOT a.isdeleted;
END $$;

CREATE FUNCTION common.p_getalerts() RETURNS SETOF common.v_alerts
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_alerts v WHERE NOT v."IsDeleted" ORDER BY v."AlertID";
END $$;

-- @ProductId 0 or NULL: every product; @Instance NULL or '': every instance.
CREATE FUNCTION common.p_getfilteredalerts(productid int DEFAULT NULL, instance text DEFAULT NULL) RETURNS SETOF common.v_alerts
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_alerts v
        WHERE NOT v."IsDeleted" AND (coalesce(productid, 0) = 0 OR v."ProductId" = productid)
          AND (coalesce(instance, '') = '' OR upper(v."Instance") = upper(instance))
        ORDER BY v."AlertID";
END $$;

-- @alertsXML: <AlertsMetadata><AlertMetadata><ProductId>n</ProductId><Metric>..</Metric><Message>..</Message>
-- <Preview>..</Preview><PluralMessage>..</PluralMessage><PluralPreview>..</PluralPreview><KB>..</KB><LinkToWiki>..
-- </LinkToWiki><LinkToDetails>..</LinkToDetails><LinkToDashboard>..</LinkToDashboard></AlertMetadata>...</AlertsMetadata>.
CREATE FUNCTION common.p_createupdatealertsmetadata(alertsxml text DEFAULT NULL) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    x record;
BEGIN
    FOR x IN SELECT common.f_int(t.productid) AS pid, coalesce(t.metric, '') AS metric,
                    nullif(t.message, '') AS message, nullif(t.preview, '') AS preview,
                    nullif(t.pluralmessage, '') AS pluralmessage, nullif(t.pluralpreview, '') AS pluralpreview,
                    nullif(t.kb, '') AS kb, nullif(t.linktowiki, '') AS linktowiki,
                    nullif(t.linktodetails, '') AS linktodetails, nullif(t.linktodashboard, '') AS linktodashboard
             FROM XMLTABLE('/AlertsMetadata/AlertMetadata' PASSING common.f_xml(alertsxml) COLUMNS
                 productid text PATH 'ProductId', metric text PATH 'Metric', message text PATH 'Message',
                 preview text PATH 'Preview', pluralmessage text PATH 'PluralMessage',
                 pluralpreview text PATH 'PluralPreview', kb text PATH 'KB', linktowiki text PATH 'LinkToWiki',
                 linktodetails text PATH 'LinkToDetails', linktodashboard text PATH 'LinkToDashboard') t LOOP
        UPDATE common.alertsmetadata m SET
            message = x.message, preview = x.preview, pluralmessage = x.pluralmessage, pluralpreview = x.pluralpreview,
            kb = x.kb, linktowiki = x.linktowiki, linktodetails = x.linktodetails, linktodashboard = x.linktodashboard
        WHERE m.productid = x.pid AND m.metric = x.metric;
        IF NOT FOUND THEN
            INSERT INTO common.alertsmetadata (productid, metric, message, preview, pluralmessage, pluralpreview, kb,
                                               linktowiki, linktodetails, linktodashboard)
                VALUES (x.pid, x.metric, x.message, x.preview, x.pluralmessage, x.pluralpreview, x.kb, x.linktowiki,
                        x.linktodetails, x.linktodashboard);
        END IF;
    END LOOP;
END $$;

-- Called with AlertMetadataFilter's property: @AlertsXML <AlertsMetadata><AlertMetadata><ProductId>n</ProductId>
-- <Metric>m</Metric></AlertMetadata>...</AlertsMetadata>; the metadata of those (product, metric) pairs, all of it
-- for an empty list.
CREATE FUNCTION common.p_getalertsmetadata(alertsxml text DEFAULT NULL)
RETURNS TABLE ("ProductId" int, "Metric" text, "Message" text, "Preview" text, "PluralMessage" text,
               "PluralPreview" text, "KB" text, "LinkToWiki" text, "LinkToDetails" text, "LinkToDashboard" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
DECLARE
    doc xml := common.f_xml(alertsxml);
BEGIN
    RETURN QUERY SELECT m.productid, m.metric, m.message, m.preview, m.pluralmessage, m.pluralpreview, m.kb, m.linktowiki,
                        m.linktodetails, m.linktodashboard
        FROM common.alertsmetadata m
        WHERE NOT EXISTS (SELECT 1 FROM XMLTABLE('/AlertsMetadata/AlertMetadata' PASSING doc COLUMNS metric text PATH 'Metric') t)
           OR EXISTS (SELECT 1 FROM XMLTABLE('/AlertsMetadata/AlertMetadata' PASSING doc COLUMNS
                                             productid text PATH 'ProductId', metric text PATH 'Metric') t
                      WHERE common.f_int(t.productid) = m.productid AND t.metric = m.metric)
        ORDER BY m.productid, m.metric;
END $$;

-- Alert counts per severity of a set of alert rows.
CREATE FUNCTION common.f_severitycount(severities text[], wanted text) RETURNS int
LANGUAGE sql IMMUTABLE AS $$
    SELECT count(*)::int FROM unnest(severities) s
    WHERE CASE lower(s) WHEN 'informational' THEN 'info' ELSE lower(s) END = wanted
$$;

-- Called with PermissionFilter's (or LimitedOutputFilter's) properties: counts of the viewer's active alerts per
-- severity, of one instance when @InstanceName is given.
CREATE FUNCTION common.p_getalertcounts(vieweruserid int DEFAULT NULL, instancename text DEFAULT NULL, count int DEFAULT NULL)
RETURNS TABLE ("Critical" int, "Warning" int, "Info" int, "Ok" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT common.f_severitycount(s, 'critical'), common.f_severitycount(s, 'warning'),
                        common.f_severitycount(s, 'info'), common.f_severitycount(s, 'ok')
        FROM (SELECT coalesce(array_agg(a.severity), '{}') AS s FROM common.f_visiblealerts(vieweruserid, instancename) a) x;
END $$;

-- Called with LimitedOutputFilter's properties: the @Count metrics with most active alerts, with counts per severity.
CREATE FUNCTION common.p_getalertsbymetric(vieweruserid int DEFAULT NULL, instancename text DEFAULT NULL, count int DEFAULT NULL)
RETURNS TABLE ("Metric" text, "Critical" int, "Warning" int, "Info" int, "Ok" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT x.metric, common.f_severitycount(x.s, 'critical'), common.f_severitycount(x.s, 'warning'),
                        common.f_severitycount(x.s, 'info'), common.f_severitycount(x.s, 'ok')
        FROM (SELECT a.metric, array_agg(a.severity) AS s FROM common.f_visiblealerts(vieweruserid, instancename) a
              GROUP BY a.metric) x
        ORDER BY cardinality(x.s) DESC, x.metric
        LIMIT CASE WHEN count > 0 THEN count END;
END $$;

-- Result set 1: the (Category, Severity) pairs of the viewer's active alerts (of one instance when @InstanceName is
-- not ''); result set 2: (Category, Severity, Count). The caller orders the categories and takes @Count.
CREATE FUNCTION common.p_getalertsbycategory(vieweruserid int DEFAULT NULL, instancename text DEFAULT NULL, count int DEFAULT NULL)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    pairs refcursor;
    counts refcursor;
BEGIN
    OPEN pairs FOR SELECT a.alertcategory AS "Category", a.severity AS "Severity"
        FROM common.f_visiblealerts(vieweruserid, instancename) a
        GROUP BY a.alertcategory, a.severity ORDER BY 1, 2;
    RETURN NEXT pairs;
    OPEN counts FOR SELECT a.alertcategory AS "Category", a.severity AS "Severity", count(*)::int AS "Count"
        FROM common.f_visiblealerts(vieweruserid, instancename) a
        GROUP BY a.alertcategory, a.severity ORDER BY 1, 2;
    RETURN NEXT counts;
END $$;

-- Called with LimitedOutputFilter's properties: the @Count products with most active alerts of the viewer.
CREATE FUNCTION common.p_getproductbyalerts(vieweruserid int DEFAULT NULL, instancename text DEFAULT NULL, count int DEFAULT NULL)
RETURNS TABLE ("ProductId" int, "ProductName" text, "InstanceName" text, "Critical" int, "Warning" int, "Info" int, "Ok" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT rp.id, rp.name, rp.instancename, common.f_severitycount(x.s, 'critical'),
                        common.f_severitycount(x.s, 'warning'), common.f_severitycount(x.s, 'info'),
                        common.f_severitycount(x.s, 'ok')
        FROM (SELECT a.productid, array_agg(a.severity) AS s FROM common.f_visiblealerts(vieweruserid, instancename) a
              GROUP BY a.productid) x
        JOIN common.registeredproducts rp ON rp.id = x.productid
        ORDER BY cardinality(x.s) DESC, rp.id
        LIMIT CASE WHEN count > 0 THEN count END;
END $$;

-- Called with LimitedOutputFilter's properties: the @Count instances with most active alerts of the viewer.
CREATE FUNCTION common.p_getinstancesbyalerts(vieweruserid int DEFAULT NULL, instancename text DEFAULT NULL, count int DEFAULT NULL)
RETURNS TABLE ("InstanceName" text, "Critical" int, "Warning" int, "Info" int, "Ok" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT x.instance, common.f_severitycount(x.s, 'critical'), common.f_severitycount(x.s, 'warning'),
                        common.f_severitycount(x.s, 'info'), common.f_severitycount(x.s, 'ok')
        FROM (SELECT upper(a.instance) AS instance, array_agg(a.severity) AS s
              FROM common.f_visiblealerts(vieweruserid, instancename) a
              WHERE a.instance <> '' GROUP BY upper(a.instance)) x
        ORDER BY cardinality(x.s) DESC, x.instance
        LIMIT CASE WHEN count > 0 THEN count END;
END $$;

-- Splits a comma list parameter into its trimmed, non-empty items.
CREATE FUNCTION common.f_list(s text) RETURNS text[]
LANGUAGE sql IMMUTABLE AS $$
    SELECT coalesce(array_agg(btrim(x)), '{}') FROM unnest(string_to_array(s, ',')) x WHERE btrim(x) <> ''
$$;

-- Called with AlertsFilter's properties: a page (@Offset, @Count; 0 = all) of the viewer's active alerts, newest
-- first. Comma lists, each empty = no filter: @Products product ids, @Categories, @Severities (names or stored
-- descriptions), @Metrics, @Tags tag ids (on the alert's instance or database, by name).
CREATE FUNCTION common.p_getalertsfiltered(vieweruserid int DEFAULT NULL, products text DEFAULT NULL,
    categories text DEFAULT NULL, severities text DEFAULT NULL, metrics text DEFAULT NULL, tags text DEFAULT NULL,
    "offset" int DEFAULT NULL, count int DEFAULT NULL)
RETURNS SETOF common.v_alerts
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
DECLARE
    pids int[];
    tids int[];
    cats text[] := array(SELECT lower(x) FROM unnest(common.f_list(categories)) x);
    sevs text[] := array(SELECT CASE lower(x) WHEN 'informational' THEN 'info' ELSE lower(x) END FROM unnest(common.f_list(severities)) x);
    mets text[] := array(SELECT lower(x) FROM unnest(common.f_list(metrics)) x);
BEGIN
    BEGIN
        pids := common.f_list(products)::int[];
        tids := common.f_list(tags)::int[];
    EXCEPTION WHEN invalid_text_representation OR numeric_value_out_of_range THEN
        RAISE EXCEPTION 'Product and tag ids must be numbers: products=%, tags=%', products, tags USING ERRCODE = 'MS016';
    END;
    RETURN QUERY SELECT v.* FROM common.v_alerts v
        WHERE v."AlertID" IN (SELECT a.id FROM common.f_visiblealerts(vieweruserid) a)
          AND (cardinality(pids) = 0 OR v."ProductId" = ANY (pids))
          AND (cardinality(cats) = 0 OR lower(v."AlertCategory") = ANY (cats))
          AND (cardinality(sevs) = 0 OR lower(v."Severity") = ANY (sevs))
          AND (cardinality(mets) = 0 OR lower(v."Metric") = ANY (mets))
          AND (cardinality(tids) = 0 OR EXISTS (
                SELECT 1 FROM common.tagresources tr
                LEFT JOIN common.instances i ON tr.resourcetype = 1 AND i.id = tr.resourceid
                LEFT JOIN common.databases d ON tr.resourcetype = 2 AND d.id = tr.resourceid
                LEFT JOIN common.instances di ON di.id = d.instanceid
                WHERE tr.tagid = ANY (tids)
                  AND (upper(i.name) = upper(v."Instance")
                       OR (upper(di.name) = upper(v."Instance") AND upper(d.name) = upper(v."Database")))))
        ORDER BY v."LastActiveTime" DESC, v."AlertID" DESC
        OFFSET greatest(coalesce("offset", 0), 0)
        LIMIT CASE WHEN count > 0 THEN count END;
END $$;

-- Called with PermissionFilter's property: the metric names of the viewer's active alerts and of the metadata of
-- his products.
CREATE FUNCTION common.p_getallmetrcis(vieweruserid int DEFAULT NULL) RETURNS TABLE ("Metric" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT a.metric FROM common.f_visiblealerts(vieweruserid) a WHERE a.metric <> ''
        UNION
        SELECT m.metric FROM common.alertsmetadata m
        WHERE m.metric <> '' AND m.productid IN (SELECT common.f_visibleproducts(vieweruserid))
        ORDER BY 1;
END $$;

-- Called with PermissionFilter's property: the products the viewer holds a permission on (all for dashboard
-- administrators and guests).
CREATE FUNCTION common.p_getproductsforcurrentuser(vieweruserid int DEFAULT NULL)
RETURNS TABLE ("Id" int, "Name" text, "ShortName" text, "InstanceName" text, "Version" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT rp.id, rp.name, rp.shortname, rp.instancename, rp.version FROM common.registeredproducts rp
        WHERE rp.id IN (SELECT common.f_visibleproducts(vieweruserid)) ORDER BY rp.taborder NULLS LAST, rp.id;
END $$;
