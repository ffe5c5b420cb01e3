-- The nodes of the failover cluster this instance runs on, one row each, node name in the first column; no rows when not clustered.
IF OBJECT_ID('sys.dm_os_cluster_nodes') IS NOT NULL
    EXEC ('SELECT NodeName FROM sys.dm_os_cluster_nodes')
ELSE
    SELECT NodeName FROM ::fn_virtualservernodes()
