/*
 * Shared enums and plain data holders: the set of games, button styles and icons, plus records for
 * one import job and one installed-mod row.
 */
namespace ModImporter
{
    /// <summary>支持的游戏。</summary>
    internal enum GameKind
    {
        /// <summary>
        /// Zero is Unknown, so the Kind field of a new Job or InstalledMod reads as Unknown until
        /// it is set. The other member names match Lang's game_ key suffixes.
        /// </summary>
        Unknown = 0,
        Stellaris,        // 群星
        Warhammer3,       // 战锤 3
        Terraria,         // 泰拉瑞亚
        Stardew,          // 星露谷
        Minecraft,        // 我的世界
        RimWorld,         // 环世界
        RustedWarfare,    // 铁锈战争
    }

    /// <summary>按钮样式。</summary>
    internal enum BtnKind
    {
        Primary,
        Ghost,
        Danger,
        Subtle,
        Accent,
    }

    /// <summary>图标集。</summary>
    internal enum Glyph
    {
        Planet,
        Shield,
        Sword,
        Leaf,
        Cube,
        Grid,
        Bolt,
        Download,
        Folder,
        FolderOpen,
        Trash,
        Refresh,
        Close,
        Min,
        Max,
        Restore,
        Check,
        Chevron,
        Plus,
        Search,
        Scan,
        Spark,
        Arrow,
    }

    /// <summary>一个导入任务：一个 MOD 文件或文件夹及其所属游戏。</summary>
    internal class Job
    {
        public GameKind Kind;
        public string SourcePath;
        public bool IsDirectory;
        public string Name;
    }

    /// <summary>已安装面板里的一行。</summary>
    internal class InstalledMod
    {
        public GameKind Kind;
        public string Name = "";
        public long Size;
        public bool External;
        public string TypeLabel = "";
        public string InfoLabel = "";
        /// <summary>
        /// One row can cover several files or folders, so paths are kept in a list. Like the string
        /// fields, the list is created empty, so it is not null on a new object.
        /// </summary>
        public System.Collections.Generic.List<string> Paths = new System.Collections.Generic.List<string>();
    }
}
