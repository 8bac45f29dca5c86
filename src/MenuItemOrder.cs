/*
 * Gives ordering numbers to menu items in four nested enums. In the first three, each block opens
 * with a Divider value and the entries after it count up by one, so the divider's number places
 * its whole block. Blocks are spaced 100 apart, which holds as long as a block stays under 100
 * entries.
 */
namespace LansaLix
{
    /// <summary>
    /// Inside this class the name LansaLix means the nested enum, not the namespace; use
    /// global::LansaLix to reach the namespace.
    /// </summary>
    public static class MenuItemOrder
    {
        /// <summary>
        /// Blocks start at 3000, 3200, 3300, 3400 and 3500; the dividers jump from Divider1 to
        /// Divider3, so nothing takes the 3100 range.
        /// </summary>
        public enum LansaLix
        {
            Divider1 = 3000,
            /// <summary>
            /// LaunchProfilesWindow is 3001, one past Divider1, and the rest follow, so
            /// DamageBreakdownWindow is 3006.
            /// </summary>
            LaunchProfilesWindow,
            ReplayWindow,
            EditorLogSettingsWindow,
            TraceWindow,
            ActionStackVisualizerWindow,
            DamageBreakdownWindow,
            
            Divider3 = 3200,
            AutoRegenSharedSOCode,
            RefreshSharedCode,
            RefreshSharedData,
            DirtyAllGameData,
            FindAndAddLooseXNodeAssetsToParentNodes,
            DirtyAllXNodeAssets,
            
            Divider4 = 3300,
            LocalModeSaveGamesEnabled,
            
            Divider5 = 3400,
            BuildServer,
            TestPlayerSaveHash,
            
            Divider6 = 3500,
            LocalModeCombatPreviewEnabled,
        }

        public enum LansaLixLocalization
        {
            Divider1 = 2000,
            LocalizationExportWindow,
            InkLocalizationWindow,

            Divider2 = 2100,
            AutoStringReport,
            MissingLocalizeReport,
            Migrate,
            SetScriptableObjectTableMetadata,
            RemoveUnusedKeysPreview,
            RemoveUnusedKeys,
            RemoveEmptyKeysPreview,
            RemoveEmptyKeys,
            RefreshIsArchivedPreview,
            RefreshIsArchived,

            Divider3 = 2200,
            Export,
            Import,

            /// <summary>
            /// This block holds the most entries, from WordCount at 2301 to ClearDynamicFontAtlases
            /// at 2316.
            /// </summary>
            Divider4 = 2300,
            WordCount,
            DumpAutoGenKeys,
            ReimportStringTables,
            ClearTranslations,
            BuildArtemisSiteLocalization,
            WrapKeyNotFoundEnabled,
            FindTextInScenes,
            RemoveEndingNewlines,
            CopyFullKwillspeak,
            TranslationTagErrorReportMultipleFiles,
            TranslationTagErrorReportOneFile,
            RefreshIsSmart,
            CreateBlankEntriesForAllLanguages,
            MarkAllTranslationsDonePreview,
            MarkAllTranslationsDone,
            ClearDynamicFontAtlases,
        }

        /// <summary>
        /// This enum reuses the 2000 to 2300 range of LansaLixLocalization; the two are separate
        /// enums.
        /// </summary>
        public enum LansaLixSharedSOs
        {
            Divider1 = 2000,
            /// <summary>
            /// RefreshSharedData is 2001 here, the same number as LocalizationExportWindow, and
            /// 3203 in the LansaLix enum; entries with the same name in different enums are
            /// separate values.
            /// </summary>
            RefreshSharedData,
            FindAndAddLooseXNodeAssetsToParentNodes,
            DirtyAllXNodeAssets,

            Divider2 = 2100,
            CopyCodeFiles,
            GenerateManifest,
            BuildFlatBufferFile,

            Divider3 = 2200,
            IsManifestUpToDate,
            GenerateManifestIfOutOfDate,

            Divider4 = 2300,
            FillBinaryCache,
            TestBinaryLoading,
        }

        public enum LansaLixMisc
        {
            /// <summary>
            /// This enum has no dividers, so it counts from 0: LogEditorPID is 0 and HotkeyCharsAll
            /// is 5.
            /// </summary>
            LogEditorPID,
            TestSlack,
            ClearPlayModeCommandLine,
            NumAssetsSelected,
            HotkeyChars,
            HotkeyCharsAll,
        }
    }
}
