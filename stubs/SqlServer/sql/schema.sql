-- Stands in for the SQL Server repository database (MelretroCWFRepository) of the core services: its tables,
-- kept in PostgreSQL and reached through the TDS stand-in (src/). Loaded by start.sh before the *.sql function files.
--
-- Calling conventions (how a SQL Server call maps onto this database; see also src/PgBackend.cs):
--  * `Common.p_X` (or `[Common].[p_X]`) called as a stored procedure runs the function common.p_x; T-SQL schema
--    and procedure names become lower case, `dbo` is the default schema.
--  * Parameters are passed by name in named notation: `@ProductID` -> `productid => value`, each value cast to the
--    declared argument type. A parameter the client did not send, or sent as DEFAULT (a C# null value), takes the
--    argument's default: every non-key argument has `DEFAULT NULL` (a missing argument without default fails with
--    SQL Server's error 201, an unknown one with 8145).
--  * Results: RETURNS void = no result set; RETURNS SETOF/TABLE (or a scalar) = one result set; refcursors
--    (RETURNS SETOF refcursor, or OUT arguments of type refcursor) = one result set each, in order.
--  * Output parameters: OUT/INOUT arguments of the same name as the SqlParameter (Direction Output). An OUT argument
--    named `rowcount` is the rows-affected count that ExecuteNonQuery returns (without it ExecuteNonQuery gets -1,
--    as with SET NOCOUNT ON).
--  * Errors: `RAISE EXCEPTION '...' USING ERRCODE = 'MS011'` reaches the C# as SqlException number 50000 with
--    Class 11 ('MS016' -> Class 16, as RAISERROR(msg, 16, 1)); other PostgreSQL errors map to the nearest SQL Server
--    error (unique key 2627, foreign key 547, not null 515, conversion 245, otherwise 50000 class 16).
--  * Result column names keep the casing the C# reads (quoted aliases such as "ProductID"); SqlDataReader also
--    matches names case-insensitively. Types: int4 -> int, boolean -> bit, timestamp -> datetime2, text -> nvarchar.
--  * Each call runs in its own transaction, so every procedure is atomic.
--  * SQL batches (and sp_executesql) run as PostgreSQL SQL: [bracketed] names are accepted
--    (`Common.[Database-RegisteredProduct]` -> common."database-registeredproduct").
-- Times are stored as UTC timestamps without time zone.

CREATE SCHEMA common;
CREATE SCHEMA dbo;

CREATE TABLE dbo.repositoryinfo (
    version text NOT NULL
);
INSERT INTO dbo.repositoryinfo (version) VALUES ('1.0.0.0');

CREATE TABLE common.registeredproducts (
    id serial PRIMARY KEY,
    name text NOT NULL,
    shortname text NOT NULL DEFAULT '',
    version text NOT NULL DEFAULT '',
    instancename text NULL,
    registeringuser text NOT NULL DEFAULT '',
    registrationdatetime timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    location text NOT NULL DEFAULT '',
    connectionuser text NULL,
    connectionpassword text NULL,          -- stored as sent (encrypted by the caller)
    status text NOT NULL DEFAULT '',
    resturl text NOT NULL DEFAULT '',
    weburl text NOT NULL DEFAULT '',
    jarfile text NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    defaultpage text NOT NULL DEFAULT '',
    restfile text NOT NULL DEFAULT '',
    isloadable boolean NOT NULL DEFAULT true,
    productserviceshost text NOT NULL DEFAULT '',
    productservicesport int NOT NULL DEFAULT 0,
    istaggable boolean NOT NULL DEFAULT false,
    isredirectable boolean NOT NULL DEFAULT false,
    iswarenabled boolean NOT NULL DEFAULT false,
    warfilepath text NULL,
    isselfhosted boolean NOT NULL DEFAULT false,
    mincwfversion text NOT NULL DEFAULT '',
    taborder int NULL
);

-- Row shape [P] of the callers (CreateProduct(IDataReader)).
CREATE VIEW common.v_products AS
SELECT id AS "ID", name AS "Name", shortname AS "ShortName", version AS "Version",
       registeringuser AS "RegisteringUser", registrationdatetime AS "RegistrationDateTime",
       location AS "Location", status AS "Status", weburl AS "WebURL", resturl AS "RestURL",
       jarfile AS "JarFile", description AS "Description", defaultpage AS "DefaultPage",
       isloadable AS "IsLoadable", restfile AS "RestFile", connectionuser AS "ConnectionUser",
       connectionpassword AS "ConnectionPassword", instancename AS "InstanceName",
       productserviceshost AS "ProductServicesHost", productservicesport AS "ProductServicesPort",
       istaggable AS "IsTaggable", isredirectable AS "IsRedirectable", iswarenabled AS "IsWarEnabled",
       warfilepath AS "WarFilePath", isselfhosted AS "IsSelfHosted", mincwfversion AS "MinCwfVersion"
FROM common.registeredproducts;

CREATE TABLE common.configuration (
    key text PRIMARY KEY,
    value text NULL
);

CREATE TABLE common.instances (
    id serial PRIMARY KEY,
    name text NOT NULL UNIQUE,
    utcfirstseen timestamp NOT NULL,
    utclastseen timestamp NOT NULL,
    version text NULL,
    edition text NULL,
    owner text NULL,
    location text NULL,
    comments text NULL
);

CREATE TABLE common."instance-registeredproduct" (
    instanceid int NOT NULL REFERENCES common.instances (id) ON DELETE CASCADE,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    status int NOT NULL DEFAULT 0,
    PRIMARY KEY (instanceid, productid)
);

CREATE TABLE common.databases (
    id serial PRIMARY KEY,
    instanceid int NOT NULL REFERENCES common.instances (id) ON DELETE CASCADE,
    name text NOT NULL,
    utcfirstseen timestamp NOT NULL,
    utclastseen timestamp NOT NULL,
    owner text NULL,
    location text NULL,
    UNIQUE (instanceid, name)
);

CREATE TABLE common."database-registeredproduct" (
    databaseid int NOT NULL REFERENCES common.databases (id) ON DELETE CASCADE,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    status int NOT NULL DEFAULT 0,
    PRIMARY KEY (databaseid, productid)
);

CREATE TABLE common.users (
    id serial PRIMARY KEY,
    account text NOT NULL UNIQUE,          -- lower case
    usertype text NOT NULL DEFAULT 'U',    -- 'U' user, 'G' group account, 'A'/'M' administrators
    sid text NULL,
    enabled boolean NOT NULL DEFAULT true,
    displayname text NULL
);

CREATE TABLE common.roles (
    id serial PRIMARY KEY,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    name text NOT NULL,
    UNIQUE (productid, name)
);

CREATE TABLE common.permissions (
    id serial PRIMARY KEY,
    userid int NOT NULL REFERENCES common.users (id) ON DELETE CASCADE,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    roleid int NOT NULL REFERENCES common.roles (id) ON DELETE CASCADE,
    groupid int NULL REFERENCES common.users (id) ON DELETE CASCADE   -- group the permission is inherited from
);

CREATE TABLE common.permissioninstances (
    permissionid int NOT NULL REFERENCES common.permissions (id) ON DELETE CASCADE,
    instanceid int NOT NULL REFERENCES common.instances (id) ON DELETE CASCADE,
    PRIMARY KEY (permissionid, instanceid)
);

-- Row shape [U] + [UP]: one row per permission of a user, one row with NULL permission columns for a user
-- without permission.
CREATE VIEW common.v_userpermissions AS
SELECT u.id AS "UserID", u.account AS "Account", u.usertype AS "UserType", u.sid AS "SID",
       u.enabled AS "Enabled", u.displayname AS "DisplayName",
       p.id AS "PermissionID", p.productid AS "ProductID", coalesce(rp.instancename, '') AS "InstanceName",
       p.roleid AS "RoleID", rp.name AS "ProductName", r.name AS "RoleName", p.groupid AS "GroupID"
FROM common.users u
LEFT JOIN common.permissions p ON p.userid = u.id
LEFT JOIN common.roles r ON r.id = p.roleid
LEFT JOIN common.registeredproducts rp ON rp.id = p.productid;

CREATE TABLE common.tags (
    id serial PRIMARY KEY,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    name text NOT NULL,
    description text NULL,
    UNIQUE (productid, name)
);

CREATE TABLE common.tagresources (
    tagid int NOT NULL REFERENCES common.tags (id) ON DELETE CASCADE,
    resourcetype int NOT NULL,
    resourceid int NOT NULL,
    PRIMARY KEY (tagid, resourcetype, resourceid)
);

CREATE TABLE common.auditlog (
    id serial PRIMARY KEY,
    utctimestamp timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    userid int NULL,
    username text NULL,
    changes text NULL,
    tagid text NULL,                       -- may be a comma-separated list
    tagname text NULL,
    tagdescription text NULL,
    tagproductid int NULL,
    sourceproductid int NULL,
    instanceid int NULL,
    databaseid int NULL,
    exception text NULL
);

CREATE TABLE common.alerts (
    id serial PRIMARY KEY,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    alertcategory text NOT NULL DEFAULT '',
    metric text NOT NULL DEFAULT '',
    value text NOT NULL DEFAULT '',
    severity text NOT NULL DEFAULT '',
    starttime timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    lastactivetime timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    instance text NOT NULL DEFAULT '',
    database text NOT NULL DEFAULT '',
    "table" text NOT NULL DEFAULT '',
    summary text NOT NULL DEFAULT '',
    message text NOT NULL DEFAULT '',
    preview text NOT NULL DEFAULT '',
    pluralmessage text NOT NULL DEFAULT '',
    pluralpreview text NOT NULL DEFAULT '',
    kb text NOT NULL DEFAULT '',
    linktodetails text NOT NULL DEFAULT '',
    linktodashboard text NOT NULL DEFAULT '',
    isdeleted boolean NOT NULL DEFAULT false
);

CREATE TABLE common.alertsmetadata (
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    metric text NOT NULL,
    message text NULL,
    preview text NULL,
    pluralmessage text NULL,
    pluralpreview text NULL,
    kb text NULL,
    linktowiki text NULL,
    linktodetails text NULL,
    linktodashboard text NULL,
    PRIMARY KEY (productid, metric)
);

CREATE TABLE common.licenses (
    id serial PRIMARY KEY,
    productid int NOT NULL UNIQUE REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    keystring text NOT NULL DEFAULT '',
    repository text NOT NULL DEFAULT '',
    status int NOT NULL DEFAULT 0,
    istrial boolean NOT NULL DEFAULT false,
    ispermanent boolean NOT NULL DEFAULT false,
    isenterprise boolean NOT NULL DEFAULT false,
    licenseabouttoexpire boolean NOT NULL DEFAULT false,
    expiration timestamp NULL,
    daystoexpire int NULL,
    licensedservers int NOT NULL DEFAULT 0,
    monitoredservers int NOT NULL DEFAULT 0,
    comments text NULL,
    resturl text NULL,
    weburl text NULL
);

CREATE TABLE common.widgets (
    id serial PRIMARY KEY,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    name text NOT NULL,
    version text NULL,
    type text NULL,
    packageuri text NULL,
    datauri text NOT NULL DEFAULT '',
    description text NULL,
    navigationlink text NOT NULL DEFAULT '',
    settings text NULL,                    -- JSON
    defaultviews text NULL,                -- comma-separated view names
    collapsed boolean NOT NULL DEFAULT false,
    UNIQUE (productid, name)
);

CREATE TABLE common.views (
    id serial PRIMARY KEY,
    name text NOT NULL UNIQUE
);
INSERT INTO common.views (name) VALUES ('Overview'), ('Details');

CREATE TABLE common.viewdefaultwidgets (
    viewid int NOT NULL REFERENCES common.views (id) ON DELETE CASCADE,
    widgetid int NOT NULL REFERENCES common.widgets (id) ON DELETE CASCADE,
    PRIMARY KEY (viewid, widgetid)
);

CREATE TABLE common.viewcolumns (
    id serial PRIMARY KEY,
    viewid int NOT NULL REFERENCES common.views (id) ON DELETE CASCADE,
    columnorder int NOT NULL DEFAULT 0,
    width text NULL,
    settings text NULL
);

CREATE TABLE common.viewcolumnwidgets (
    columnid int NOT NULL REFERENCES common.viewcolumns (id) ON DELETE CASCADE,
    widgetid int NOT NULL REFERENCES common.widgets (id) ON DELETE CASCADE,
    widgetorder int NOT NULL DEFAULT 0,
    settings text NULL,
    collapsed boolean NOT NULL DEFAULT false,
    PRIMARY KEY (columnid, widgetid)
);

-- Product widget configurations (kept in step with common.widgets by the core services' embedded
-- "UpdateProductWidgetConfig" script) and the users' own configurations of them (WidgetConfig).
CREATE TABLE common.productwidgetconfig (
    productwidgetconfigid int PRIMARY KEY REFERENCES common.widgets (id) ON DELETE CASCADE,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    settings text NULL                     -- JSON
);

CREATE TABLE common.userproductwidgetconfig (
    userid int NOT NULL REFERENCES common.users (id) ON DELETE CASCADE,
    productwidgetconfigid int NOT NULL REFERENCES common.productwidgetconfig (productwidgetconfigid) ON DELETE CASCADE,
    settings text NULL,                    -- JSON
    PRIMARY KEY (userid, productwidgetconfigid)
);

CREATE TABLE common.actionspool (
    id serial PRIMARY KEY,
    actiontype text NOT NULL,              -- 'DELETE_FILE'
    filepath text NOT NULL,
    createdutc timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc')
);

CREATE TABLE common.productmigrations (
    attemptid serial PRIMARY KEY,
    productid int NOT NULL REFERENCES common.registeredproducts (id) ON DELETE CASCADE,
    migrationstatus int NOT NULL DEFAULT 0,
    lastupdatedon timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    result text NULL,
    isactive boolean NOT NULL DEFAULT true,
    migratedby text NULL,
    destinationhost text NULL,
    destinationport int NULL
);
