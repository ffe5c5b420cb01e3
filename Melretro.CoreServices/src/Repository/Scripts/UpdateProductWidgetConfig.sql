-- UpdateProductWidgetConfig: run at every start of the core services (CoreInitializationHelper,
-- after Common.p_InitializeCoreServices) as one batch.
-- Keeps the product widget configurations in step with the registered widgets: one
-- Common.ProductWidgetConfig row per widget of Common.Widgets (ProductWidgetConfigId = the widget's
-- ID, its ProductID, Settings = the widget's default settings JSON). The users' own configurations
-- (Common.UserProductWidgetConfig, written by Common.p_CreateUpdateUsersProductWidgetConfig) are
-- left as they are.
-- Plain statements only: the repository may be the SQL Server stand-in, which hands batches on to
-- PostgreSQL.

UPDATE Common.ProductWidgetConfig
SET Settings = (SELECT w.Settings FROM Common.Widgets w WHERE w.ID = ProductWidgetConfig.ProductWidgetConfigId)
WHERE EXISTS (SELECT 1 FROM Common.Widgets w WHERE w.ID = ProductWidgetConfig.ProductWidgetConfigId);

INSERT INTO Common.ProductWidgetConfig (ProductWidgetConfigId, ProductID, Settings)
SELECT w.ID, w.ProductID, w.Settings
FROM Common.Widgets w
WHERE NOT EXISTS (SELECT 1 FROM Common.ProductWidgetConfig c WHERE c.ProductWidgetConfigId = w.ID);
