-- Stands in for the SQL Server repository's dashboard procedures: views, their columns and placed widgets, product
-- widgets and their default views, the users' widget configurations, the DBA dashboard visibility and the
-- products' tab order (Common.p_*, notes/repository-procedures.md §2.9). Conventions: see the top of schema.sql;
-- XML helpers in access.sql. Settings are JSON texts kept as sent.

-- Row shape [W]: a product widget with its product.
CREATE VIEW common.v_widgets AS
SELECT w.id AS "WidgetID", w.name AS "WidgetName", w.packageuri AS "WidgetPackageURI", w.version AS "WidgetVersion",
       w.type AS "WidgetType", w.datauri AS "WidgetDataURI", w.description AS "WidgetDescription",
       w.navigationlink AS "WidgetNavigationLink", w.defaultviews AS "WidgetDefaultViews", w.settings AS "WidgetSettings",
       w.collapsed AS "WidgetCollapsed",
       rp.id AS "ProductID", rp.name AS "ProductName", rp.instancename AS "ProductInstanceName",
       rp.description AS "ProductDescription", rp.resturl AS "ProductRestURL", rp.weburl AS "ProductWebURL",
       rp.version AS "ProductVersion"
FROM common.widgets w
JOIN common.registeredproducts rp ON rp.id = w.productid;

-- A view's columns (row shape [VC]).
CREATE FUNCTION common.f_viewcolumns(vid int) RETURNS TABLE ("ID" int, "Width" text, "ColumnOrder" int, "Settings" text)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT c.id, c.width, c.columnorder, c.settings FROM common.viewcolumns c
        WHERE c.viewid = vid ORDER BY c.columnorder, c.id;
END $$;

-- Result sets: 1 the view ([V]: ViewID, ViewName); 2 its columns ([VC]); 3 the widgets placed in them ([VCW]);
-- 4 those widgets ([W]). Only widgets of products the user has a role on (@PermissionXML
-- <Permissions><Permission><RoleID>r</RoleID><ProductID>p</ProductID></Permission>...</Permissions>; all products for
-- @IsCoreUser), and of the products of @ProductXML <Products><Product><ProductID>p</ProductID></Product>...</Products>
-- when it lists any.
CREATE FUNCTION common.p_getviewbyid(viewid int, permissionxml text DEFAULT NULL, iscoreuser boolean DEFAULT false,
    productxml text DEFAULT NULL)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    allowed int[];
    chosen int[] := array(SELECT common.f_xmlids(productxml, '/Products/Product/ProductID'));
    v refcursor;
    cols refcursor;
    placed refcursor;
    widgets refcursor;
BEGIN
    IF coalesce(iscoreuser, false) THEN
        allowed := array(SELECT rp.id FROM common.registeredproducts rp);
    ELSE
        allowed := array(SELECT common.f_xmlids(permissionxml, '/Permissions/Permission/ProductID'));
    END IF;
    IF cardinality(chosen) > 0 THEN
        allowed := array(SELECT unnest(allowed) INTERSECT SELECT unnest(chosen));
    END IF;
    OPEN v FOR SELECT vw.id AS "ViewID", vw.name AS "ViewName" FROM common.views vw WHERE vw.id = viewid;
    RETURN NEXT v;
    OPEN cols FOR SELECT * FROM common.f_viewcolumns(viewid);
    RETURN NEXT cols;
    OPEN placed FOR SELECT cw.columnid AS "ColumnID", cw.widgetid AS "WidgetID", cw.widgetorder AS "WidgetOrder",
                           cw.settings AS "Settings", w.settings AS "WidgetSettings", cw.collapsed AS "Collapsed"
        FROM common.viewcolumnwidgets cw
        JOIN common.viewcolumns c ON c.id = cw.columnid
        JOIN common.widgets w ON w.id = cw.widgetid
        WHERE c.viewid = viewid AND w.productid = ANY (allowed)
        ORDER BY c.columnorder, cw.widgetorder, cw.widgetid;
    RETURN NEXT placed;
    OPEN widgets FOR SELECT vw.* FROM common.v_widgets vw
        WHERE vw."ProductID" = ANY (allowed)
          AND vw."WidgetID" IN (SELECT cw.widgetid FROM common.viewcolumnwidgets cw JOIN common.viewcolumns c ON c.id = cw.columnid
                                WHERE c.viewid = viewid)
        ORDER BY vw."WidgetID";
    RETURN NEXT widgets;
END $$;

-- Result sets: 1 the view ([V]); 2 its default widgets ([W], see p_AddWidgetToView); 3 its columns ([VC]; a view
-- without columns gets one unsaved column, ID 0, for the caller to deal the widgets into); 4 widget placements
-- ([VCW]), none: the caller deals the default widgets into the columns and saves the layout with UpdateView.
-- Nothing is changed here.
CREATE FUNCTION common.p_resettodefaultwidgets(viewid int) RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    v refcursor;
    widgets refcursor;
    cols refcursor;
    placed refcursor;
BEGIN
    OPEN v FOR SELECT vw.id AS "ViewID", vw.name AS "ViewName" FROM common.views vw WHERE vw.id = viewid;
    RETURN NEXT v;
    OPEN widgets FOR SELECT w.* FROM common.v_widgets w
        WHERE w."WidgetID" IN (SELECT d.widgetid FROM common.viewdefaultwidgets d WHERE d.viewid = viewid)
        ORDER BY w."WidgetID";
    RETURN NEXT widgets;
    IF EXISTS (SELECT 1 FROM common.viewcolumns c WHERE c.viewid = viewid) THEN
        OPEN cols FOR SELECT * FROM common.f_viewcolumns(viewid);
    ELSE
        OPEN cols FOR SELECT 0 AS "ID", NULL::text AS "Width", 1 AS "ColumnOrder", NULL::text AS "Settings";
    END IF;
    RETURN NEXT cols;
    OPEN placed FOR SELECT NULL::int AS "ColumnID", NULL::int AS "WidgetID", NULL::int AS "WidgetOrder",
                           NULL::text AS "Settings", NULL::text AS "WidgetSettings", NULL::boolean AS "Collapsed"
        WHERE false;
    RETURN NEXT placed;
END $$;

-- @Id is the view id: deletes its columns and the widgets placed in them.
CREATE FUNCTION common.p_deletefromviewcolumnbyid(id int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.viewcolumns c WHERE c.viewid = id;
END $$;

CREATE FUNCTION common.p_insertintoviewcolumn(viewid int, columnorder int DEFAULT NULL, width text DEFAULT NULL,
    settings text DEFAULT NULL, OUT columnid int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.viewcolumns AS c (viewid, columnorder, width, settings)
        VALUES (viewid, coalesce(columnorder, 0), width, settings)
        RETURNING c.id INTO columnid;
END $$;

-- Places the widget in the column (or replaces its placement there).
CREATE FUNCTION common.p_insertintoviewcolumnwidgets(widgetid int, widgetorder int DEFAULT NULL, columnid int DEFAULT NULL,
    settings text DEFAULT NULL, collapsed boolean DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.viewcolumnwidgets cw WHERE cw.columnid = columnid AND cw.widgetid = widgetid;
    INSERT INTO common.viewcolumnwidgets (columnid, widgetid, widgetorder, settings, collapsed)
        VALUES (columnid, widgetid, coalesce(widgetorder, 0), settings, coalesce(collapsed, false));
END $$;

-- The placement's settings ('' = none) and collapsed state.
CREATE FUNCTION common.p_updatewidgetsettings(columnid int, widgetid int, defaultstate boolean DEFAULT NULL,
    settings text DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.viewcolumnwidgets cw SET settings = nullif(settings, ''), collapsed = coalesce(defaultstate, cw.collapsed)
        WHERE cw.columnid = columnid AND cw.widgetid = widgetid;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

-- @ViewID: the view of that name (case-insensitive, trailing blanks ignored as SQL Server does), NULL when none.
CREATE FUNCTION common.p_getviewidbyname(viewname text DEFAULT NULL, OUT viewid int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    SELECT vw.id INTO viewid FROM common.views vw WHERE lower(rtrim(vw.name)) = lower(rtrim(viewname));
END $$;

-- Makes the widget a default widget of the view.
CREATE FUNCTION common.p_addwidgettoview(viewid int, widgetid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.viewdefaultwidgets (viewid, widgetid)
        SELECT viewid, widgetid
        WHERE NOT EXISTS (SELECT 1 FROM common.viewdefaultwidgets d WHERE d.viewid = viewid AND d.widgetid = widgetid);
END $$;

-- Adds the product's widget, or updates the one of the same name (its default views are then set anew by the
-- caller through p_AddWidgetToView); keeps the widget's product configuration in step. @widgetID: its id.
CREATE FUNCTION common.p_registerproductwidget(name text, version text DEFAULT NULL, type text DEFAULT NULL,
    packageuri text DEFAULT NULL, datauri text DEFAULT NULL, description text DEFAULT NULL,
    navigationlink text DEFAULT NULL, settings text DEFAULT NULL, defaultviews text DEFAULT NULL,
    productid int DEFAULT NULL, OUT widgetid int, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    SELECT w.id INTO widgetid FROM common.widgets w WHERE w.productid = productid AND w.name = name;
    IF widgetid IS NULL THEN
        INSERT INTO common.widgets AS w (productid, name, version, type, packageuri, datauri, description, navigationlink,
                                         settings, defaultviews)
            VALUES (productid, name, version, type, packageuri, coalesce(datauri, ''), description,
                    coalesce(navigationlink, ''), nullif(settings, ''), defaultviews)
            RETURNING w.id INTO widgetid;
    ELSE
        UPDATE common.widgets w SET version = version, type = type, packageuri = packageuri,
            datauri = coalesce(datauri, ''), description = description, navigationlink = coalesce(navigationlink, ''),
            settings = nullif(settings, ''), defaultviews = defaultviews
        WHERE w.id = widgetid;
        DELETE FROM common.viewdefaultwidgets d WHERE d.widgetid = widgetid;
    END IF;
    UPDATE common.productwidgetconfig c SET settings = nullif(settings, '') WHERE c.productwidgetconfigid = widgetid;
    IF NOT FOUND THEN
        INSERT INTO common.productwidgetconfig (productwidgetconfigid, productid, settings)
            VALUES (widgetid, productid, nullif(settings, ''));
    END IF;
    rowcount := 1;
END $$;

CREATE FUNCTION common.p_getwidgetbyid(widgetid int) RETURNS SETOF common.v_widgets
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT w.* FROM common.v_widgets w WHERE w."WidgetID" = widgetid;
END $$;

CREATE FUNCTION common.p_getwidgetsbyproduct(productid int) RETURNS SETOF common.v_widgets
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT w.* FROM common.v_widgets w WHERE w."ProductID" = productid ORDER BY w."WidgetID";
END $$;

CREATE FUNCTION common.p_getwidgets() RETURNS SETOF common.v_widgets
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT w.* FROM common.v_widgets w ORDER BY w."WidgetID";
END $$;

-- The widgets not yet placed in the view.
CREATE FUNCTION common.p_getwidgetstoaddbyview(viewid int) RETURNS SETOF common.v_widgets
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT w.* FROM common.v_widgets w
        WHERE w."WidgetID" NOT IN (SELECT cw.widgetid FROM common.viewcolumnwidgets cw
                                   JOIN common.viewcolumns c ON c.id = cw.columnid WHERE c.viewid = viewid)
        ORDER BY w."WidgetID";
END $$;

-- The DBA dashboard visibility (common.configuration 'DBADashboardVisibility'); no row until it is set.
CREATE FUNCTION common.p_getdbadashboardvisibilty() RETURNS TABLE ("Value" int)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT c.value::int FROM common.configuration c WHERE c.key = 'DBADashboardVisibility';
END $$;

CREATE FUNCTION common.p_updatedbadashboardvisibility(visibility int DEFAULT NULL) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.configuration c SET value = visibility::text WHERE c.key = 'DBADashboardVisibility';
    IF NOT FOUND THEN
        INSERT INTO common.configuration (key, value) VALUES ('DBADashboardVisibility', visibility::text);
    END IF;
END $$;

CREATE FUNCTION common.p_gettaborder() RETURNS TABLE ("ProductID" int, "TabOrder" int)
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT rp.id, rp.taborder FROM common.registeredproducts rp ORDER BY rp.taborder NULLS LAST, rp.id;
END $$;

CREATE FUNCTION common.p_updatetaborderofproduct(productid int, taborder int DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.registeredproducts rp SET taborder = taborder WHERE rp.id = productid;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

-- The default order: registration order.
CREATE FUNCTION common.p_resettaborders(OUT rowcount int)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE common.registeredproducts rp SET taborder = o.n
        FROM (SELECT x.id, row_number() OVER (ORDER BY x.id)::int AS n FROM common.registeredproducts x) o
        WHERE rp.id = o.id;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

-- Called with the properties of UserProductWidgetConfigurationFilter (@ViewerUserId, @ProductWidgetConfigId) or of
-- UserProductWidgetConfigurationByRestUrlFilter (@ViewerUserId, @RestUrl: the first widget configuration of the
-- product with that REST URL). The viewer's own configuration, else the product's default (with the viewer's
-- UserId); nothing for a product the viewer holds no permission on.
CREATE FUNCTION common.p_getusersproductwidgetconfig(vieweruserid int DEFAULT NULL, productwidgetconfigid int DEFAULT NULL,
    resturl text DEFAULT NULL)
RETURNS TABLE ("UserId" int, "ProductWidgetConfigId" int, "Settings" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
DECLARE
    cfg common.productwidgetconfig;
BEGIN
    SELECT c.* INTO cfg FROM common.productwidgetconfig c
        JOIN common.registeredproducts rp ON rp.id = c.productid
        WHERE (productwidgetconfigid IS NULL OR c.productwidgetconfigid = productwidgetconfigid)
          AND (resturl IS NULL OR lower(rp.resturl) = lower(resturl))
          AND (productwidgetconfigid IS NOT NULL OR resturl IS NOT NULL)
          AND c.productid IN (SELECT common.f_visibleproducts(vieweruserid))
        ORDER BY c.productwidgetconfigid
        LIMIT 1;
    IF NOT FOUND THEN RETURN; END IF;
    RETURN QUERY SELECT vieweruserid, cfg.productwidgetconfigid,
                        coalesce((SELECT u.settings FROM common.userproductwidgetconfig u
                                  WHERE u.userid = vieweruserid AND u.productwidgetconfigid = cfg.productwidgetconfigid),
                                 cfg.settings);
END $$;

-- Called with WidgetConfig's properties: stores the user's configuration of the product widget.
CREATE FUNCTION common.p_createupdateusersproductwidgetconfig(userid int, productwidgetconfigid int,
    settings text DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.userproductwidgetconfig u SET settings = settings
        WHERE u.userid = userid AND u.productwidgetconfigid = productwidgetconfigid;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
    IF rowcount = 0 THEN
        INSERT INTO common.userproductwidgetconfig (userid, productwidgetconfigid, settings)
            VALUES (userid, productwidgetconfigid, settings);
        rowcount := 1;
    END IF;
END $$;
