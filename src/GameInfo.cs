namespace ModImporter
{
    /// <summary>每个游戏在界面上的名字、格式提示与图标。</summary>
    internal static class GameInfo
    {
        // GameKind order, which is the chips' order
        public static readonly GameKind[] All =
        {
            GameKind.Stellaris, GameKind.Warhammer3, GameKind.Terraria, GameKind.Stardew,
            GameKind.Minecraft, GameKind.RimWorld, GameKind.RustedWarfare,
        };

        private static readonly string[] Hints =
        {
            "descriptor.mod", ".pack", ".tmod", "manifest.json", ".jar", "About.xml", "mod-info.txt",
        };

        /// <summary>The game's name in the current language (Lang's game_* texts).</summary>
        public static string DisplayName(GameKind kind) { return Lang.T("game_" + kind); }

        /// <summary>The file that marks the game's mods, the same in both languages.</summary>
        public static string FormatHint(GameKind kind) { return Hints[(int)kind - 1]; }

        /// <summary>Planet, Shield, Sword, Leaf, Cube, Grid, Bolt: the first seven glyphs.</summary>
        public static Glyph Icon(GameKind kind) { return (Glyph)((int)kind - 1); }
    }
}
