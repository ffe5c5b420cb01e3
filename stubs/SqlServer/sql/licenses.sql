-- Stands in for the SQL Server repository's licence procedures (Common.p_*, notes/repository-procedures.md §2.7):
-- one stored licence per product, kept as the product's services send it. Status is PluginCommon.LicenseStatus
-- (0 Good, 1 Expired, 2 Invalid). Conventions: see the top of schema.sql.

-- Row shape [L]: column 0 is the licence id.
CREATE VIEW common.v_licenses AS
SELECT l.id AS "ID", l.productid AS "ProductID", l.keystring AS "KeyString", l.repository AS "Repository",
       l.status AS "Status", l.istrial AS "IsTrial", l.ispermanent AS "IsPermanent", l.isenterprise AS "IsEnterprise",
       l.licenseabouttoexpire AS "LicenseAboutToExpire", l.expiration AS "Expiration", l.daystoexpire AS "DaysToExpire",
       l.licensedservers AS "LicensedServers", l.monitoredservers AS "MonitoredServers", l.comments AS "Comments",
       l.resturl AS "RestURL", l.weburl AS "WebURL"
FROM common.licenses l;

-- Row shape [LP]: the licence columns prefixed with License (LicensedServers as it is) and the product's row shape [P].
CREATE VIEW common.v_licenseswithproduct AS
SELECT l.id AS "LicenseID", l.keystring AS "LicenseKeyString", l.repository AS "LicenseRepository",
       l.licensedservers AS "LicensedServers", l.status AS "LicenseStatus", l.monitoredservers AS "LicenseMonitoredServers",
       l.isenterprise AS "LicenseIsEnterprise", l.ispermanent AS "LicenseIsPermanent", l.istrial AS "LicenseIsTrial",
       l.licenseabouttoexpire AS "LicenseLicenseAboutToExpire", l.expiration AS "LicenseExpiration",
       l.daystoexpire AS "LicenseDaysToExpire", l.comments AS "LicenseComments", l.resturl AS "LicenseRestURL",
       l.weburl AS "LicenseWebURL", l.productid AS "ProductID", p.*
FROM common.licenses l
LEFT JOIN common.v_products p ON p."ID" = l.productid;

-- Stores the product's licence, replacing the one it had; returns it.
CREATE FUNCTION common.p_createlicense(productid int, repository text DEFAULT NULL, status int DEFAULT NULL,
    istrial boolean DEFAULT NULL, ispermanent boolean DEFAULT NULL, isenterprise boolean DEFAULT NULL,
    licenseabouttoexpire boolean DEFAULT NULL, expiration timestamp DEFAULT NULL, keystring text DEFAULT NULL,
    daystoexpire int DEFAULT NULL, licensedservers int DEFAULT NULL, monitoredservers int DEFAULT NULL,
    comments text DEFAULT NULL, resturl text DEFAULT NULL, weburl text DEFAULT NULL)
RETURNS SETOF common.v_licenses
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    PERFORM common.f_storelicense(productid, keystring, repository, status, istrial, ispermanent, isenterprise,
        licenseabouttoexpire, expiration, daystoexpire, licensedservers, monitoredservers, comments, resturl, weburl);
    RETURN QUERY SELECT v.* FROM common.v_licenses v WHERE v."ProductID" = productid;
END $$;

CREATE FUNCTION common.f_storelicense(pid int, keystring text, repository text, status int, istrial boolean,
    ispermanent boolean, isenterprise boolean, abouttoexpire boolean, expiration timestamp, daystoexpire int,
    licensedservers int, monitoredservers int, comments text, resturl text, weburl text)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.licenses l SET
        keystring = coalesce(keystring, ''), repository = coalesce(repository, ''), status = coalesce(status, 0),
        istrial = coalesce(istrial, false), ispermanent = coalesce(ispermanent, false),
        isenterprise = coalesce(isenterprise, false), licenseabouttoexpire = coalesce(abouttoexpire, false),
        expiration = expiration, daystoexpire = daystoexpire, licensedservers = coalesce(licensedservers, 0),
        monitoredservers = coalesce(monitoredservers, 0), comments = comments, resturl = resturl, weburl = weburl
    WHERE l.productid = pid;
    IF NOT FOUND THEN
        INSERT INTO common.licenses (productid, keystring, repository, status, istrial, ispermanent, isenterprise,
                                     licenseabouttoexpire, expiration, daystoexpire, licensedservers, monitoredservers,
                                     comments, resturl, weburl)
        VALUES (pid, coalesce(keystring, ''), coalesce(repository, ''), coalesce(status, 0), coalesce(istrial, false),
                coalesce(ispermanent, false), coalesce(isenterprise, false), coalesce(abouttoexpire, false), expiration,
                daystoexpire, coalesce(licensedservers, 0), coalesce(monitoredservers, 0), comments, resturl, weburl);
    END IF;
END $$;

CREATE FUNCTION common.p_getlicenses() RETURNS SETOF common.v_licenseswithproduct
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_licenseswithproduct v ORDER BY v."LicenseID";
END $$;

CREATE FUNCTION common.p_getlicenseforproduct(productid int) RETURNS SETOF common.v_licenseswithproduct
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_licenseswithproduct v WHERE v."ProductID" = productid ORDER BY v."LicenseID";
END $$;
