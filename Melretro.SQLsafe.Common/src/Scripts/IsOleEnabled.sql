-- 1 when OLE Automation procedures (sp_OA*) may run on this instance, else 0. Before SQL Server 2005 they always may.
IF OBJECT_ID('sys.configurations') IS NOT NULL
    EXEC ('SELECT CONVERT(int, value_in_use) FROM sys.configurations WHERE name = ''Ole Automation Procedures''')
ELSE
    SELECT 1
