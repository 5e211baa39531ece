/*
 * Supplies user-visible strings in Chinese and English from two in-memory tables, and remembers
 * the chosen language in a small text file. On first use of the class, the static constructor
 * reads the saved choice and then fills both tables. Callers get text through T or Fmt, which read
 * the English flag on every call. Flipping the flag with Toggle changes what later lookups return,
 * but strings already fetched stay as they were. Toggle also writes the new choice back, so the
 * next run starts in the same language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ModImporter
{
    internal static class Lang
    {
        /// <summary>
        /// T reads this on every lookup. Load sets it from the preference file and Toggle flips it.
        /// It is public, so any caller can set it directly, but a direct set is not persisted until
        /// Save is called.
        /// </summary>
        public static bool English;           // false = Chinese (default), true = English

        /// <summary>
        /// Runs once, before the first access to any Lang member. The field initializers of _zh and
        /// _en run before this body, so Build finds both dictionaries already created. Load only
        /// touches English, so the order of the two calls does not matter, but both must finish
        /// before T returns anything other than the key.
        /// </summary>
        static Lang() { Load(); Build(); }

        // ---- persistence: remembers the language across runs
        internal static string PrefFile(string name = "lang.txt")
        {
            // Builds a path in a fixed subfolder of the user's roaming application-data folder.
            // The name parameter defaults to the language file, so other settings files can share
            // the same folder by passing their own name.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MOD导入器");
            // Errors while creating the folder are swallowed and the path is still returned. The
            // later read or write then fails instead, and Load and Save both catch that.
            try { if (!Directory.Exists(dir)) Directory.CreateDirectory(dir); } catch { }
            return Path.Combine(dir, name);
        }
        private static void Load()
        {
            // English is chosen only when the trimmed file text equals "en" in any letter case, so
            // " EN\r\n" counts. "zh", an empty file, a missing file or any other text leaves
            // Chinese. PrefFile is called twice here, and each call re-checks the folder.
            try { if (File.Exists(PrefFile())) English = (File.ReadAllText(PrefFile(), Encoding.UTF8).Trim().Equals("en", StringComparison.OrdinalIgnoreCase)); }
            catch { English = false; }
        }
        public static void Save()
        {
            // Writes "en" or "zh" as UTF-8 without a byte order mark. Load compares only against
            // "en", so anything else reads back as Chinese. A failed write is ignored, which
            // leaves the in-memory choice active for this run only.
            try { File.WriteAllText(PrefFile(), English ? "en" : "zh", new UTF8Encoding(false)); } catch { }
        }
        /// <summary>
        /// The flag flips before saving, so a successful write records the new language. Text
        /// already placed in controls is not updated; a view has to fetch it again, as
        /// PromoOverlay.RefreshLang does for its button.
        /// </summary>
        public static void Toggle() { English = !English; Save(); }

        // ---- lookup ----
        public static string T(string key)
        {
            // Lookup falls back in three steps: the active table, then the Chinese table, then the
            // key itself. A missing key therefore shows on screen as its raw name instead of
            // throwing. With English set, T("browse") gives "Browse" and T("no_such_key") gives
            // "no_such_key". A null key makes Dictionary.TryGetValue throw ArgumentNullException.
            Dictionary<string, string> d = English ? _en : _zh;
            string v;
            if (d.TryGetValue(key, out v)) return v;
            if (_zh.TryGetValue(key, out v)) return v;
            return key;
        }
        /// <summary>
        /// Formats the translated text with string.Format, so {0}, {1}… in the entry take the
        /// arguments in order. In English, Fmt("summary", 5, 4, 1) yields "Done · 5 total, 4 OK, 1
        /// failed". Passing fewer arguments than the highest placeholder needs throws
        /// FormatException. For an unknown key, the key itself becomes the format string.
        /// </summary>
        public static string Fmt(string key, params object[] args) { return string.Format(T(key), args); }

        /// <summary>
        /// Keyed by short ASCII ids. Build fills both tables with the same key set through Add, and
        /// no code in the class removes entries afterwards.
        /// </summary>
        private static Dictionary<string, string> _zh = new Dictionary<string, string>();
        private static Dictionary<string, string> _en = new Dictionary<string, string>();

        /// <summary>
        /// Uses indexer assignment rather than Dictionary.Add, so a repeated key silently
        /// overwrites and the last call wins in both languages. A throw here would happen inside
        /// the static constructor and make the whole class unusable.
        /// </summary>
        private static void Add(string key, string zh, string en) { _zh[key] = zh; _en[key] = en; }

        private static void Build()
        {
            // ---- top chrome & footer
            Add("app_title", "MOD 一键导入器", "MOD Importer");
            Add("app_sub", "一键识别、归类、管理 7 款游戏的 mod", "Auto-detect, sort & manage mods for 7 games");
            Add("target_dir", "目标目录", "Target folder");
            Add("footer_local", "本地运行 · 不联网 · 单文件免安装", "Local only · No online upload · Portable single file");
            Add("browse", "浏览", "Browse");
            Add("open_dir", "打开目录", "Open folder");
            Add("detect", "自动检测", "Auto-detect");
            Add("detect_busy", "检测中…", "Detecting…");
            Add("promo_btn", "AI 创作 MOD", "AI Mod Studio");

            // ---- game names (GameInfo.DisplayName)
            Add("game_Stellaris", "群星", "Stellaris");
            // The suffix after "game_" is a GameKind member name, one entry per kind except
            // Unknown. A key built from a kind's name therefore finds its display name, while
            // GameKind.Unknown has no entry and T returns the raw key.
            Add("game_Warhammer3", "战锤3", "WARHAMMER III");
            Add("game_Terraria", "泰拉瑞亚", "Terraria");
            Add("game_Stardew", "星露谷", "Stardew Valley");
            Add("game_Minecraft", "我的世界", "Minecraft");
            Add("game_RimWorld", "环世界", "RimWorld");
            Add("game_RustedWarfare", "铁锈战争", "Rusted Warfare");

            // ---- drop zone
            Add("drop_title", "导入 MOD", "Import Mods");
            Add("drop_badge", "拖拽即装", "Drag & drop");
            Add("pick_file", "选择文件", "Pick files");
            Add("pick_folder", "选择文件夹", "Pick folder");
            Add("create_btn", "想自己做一个 MOD？一句话就能生成", "Want to make one? Describe it in a sentence");

            // ---- right list
            Add("right_title", "已装 MOD", "Installed Mods");
            Add("ext_toggle", "含其他文件", "Include other files");
            Add("delete", "删除选中", "Delete selected");
            Add("open_folder", "打开所在文件夹", "Open folder");
            Add("log_title", "运行日志", "Activity log");
            Add("clear_log", "清空", "Clear");

            // ---- zone states (ui)
            Add("drop_busy", "正在识别并复制文件…", "Identifying and copying files…");
            Add("drop_hover", "松手即可导入", "Release to import");
            Add("drop_idle", "把 MOD 拖到这里", "Drop mods here");
            Add("drop_hint", "自动识别所属游戏并放入对应目录", "Auto-detects the game and sorts into the right folder");
            Add("drop_footer", "拖入后自动复制，不改动你的原文件", "Files are copied; your originals stay untouched");
            Add("tag_detect", "自动识别", "Auto-detect");
            Add("tag_update", "覆盖更新", "Overwrite update");
            Add("tag_batch", "批量导入", "Batch import");
            Add("log_wait", "等待操作…", "Waiting for action…");
            Add("list_empty", "还没有 mod", "No mods yet");
            Add("list_empty_hint", "把文件拖进左侧，或点「刷新」重新读取目录", "Drop files on the left, or click Refresh to reload the folder");

            // ---- status lines
            Add("status_ready1", "就绪 —— 把 mod 文件或文件夹拖进左侧区域，会自动识别游戏并导入。", "Ready — drop mod files or folders on the left; the game is detected automatically.");
            Add("status_ready2", "七个游戏：群星 / 战锤3 / 泰拉瑞亚 / 星露谷 / 我的世界 / 环世界 / 铁锈战争。", "Seven games: Stellaris / WARHAMMER III / Terraria / Stardew Valley / Minecraft / RimWorld / Rusted Warfare.");
            // Entries holding {0} are format strings meant for Fmt. Read through T alone, they
            // show the braces exactly as written.
            Add("status_no_dir", "{0}：没找到安装目录，请点「浏览」指定", "{0}: install folder not found — use Browse to set it");
            Add("status_dir_ok", "{0}：目标目录已就绪", "{0}: target folder ready");
            Add("log_switch", "切换到 {0}", "Switched to {0}");
            Add("browse_desc", "选择 {0} 的 mod 目标目录", "Select the mod folder for {0}");
            Add("status_dir_manual", "{0}：目标目录已改为手动指定", "{0}: target folder set manually");
            Add("log_dir_changed", "目标目录改为：{0}", "Target folder changed: {0}");
            Add("log_open_dir_empty", "目标目录为空，无法打开。", "Target folder is empty; cannot open.");
            Add("log_open_dir_fail", "打开目录失败：{0}", "Failed to open folder: {0}");

            // ---- auto-detect logs
            Add("status_detecting", "正在自动检测本机 mod 目录…", "Scanning local mod folders…");
            Add("log_detect_start", "开始自动检测：扫描已知路径 + Steam 库 + 磁盘目录。", "Auto-detect started: known paths + Steam libraries + disk scan.");
            Add("status_detect_none", "自动检测未找到任何游戏目录，请手动指定", "No game folder found; set it manually");
            Add("log_detect_none", "未检测到 mod 目录；可以在「目标目录」里手动填写，或点「浏览」选择。", "No mod folder found. Type the target path manually or use Browse.");
            // Takes two placeholders, the found count first and the total second.
            // Fmt("status_detect_done", 3, 7) reads "Auto-detect done: 3 / 7 game folders found".
            Add("status_detect_done", "自动检测完成：找到 {0} / {1} 个游戏目录", "Auto-detect done: {0} / {1} game folders found");
            Add("log_detect_done", "自动检测完成，共定位 {0} 个目录，已写入配置。", "Auto-detect done: {0} folder(s) saved to config.");
            Add("tip_detected", "已检测到：{0}", "Found: {0}");
            Add("tip_not_detected", "未检测到目录，可手动指定", "Folder not found; set manually");

            // ---- import logs & messages
            Add("pick_file_title", "选择 mod 文件", "Select mod files");
            Add("pick_folder_desc", "选择 mod 文件夹（里面要有 descriptor.mod / manifest.json / About.xml / mod-info.txt）", "Select a mod folder (must contain descriptor.mod / manifest.json / About.xml / mod-info.txt)");
            Add("log_no_recognized", "没有识别到可以导入的内容。", "Nothing recognizable found to import.");
            Add("log_supported", "支持：descriptor.mod（群星）、.pack（战锤3）、.tmod（泰拉瑞亚）、manifest.json（星露谷）、.jar（我的世界）、About.xml（环世界）、mod-info.txt（铁锈战争），以及它们的 .zip。", "Supported: descriptor.mod (Stellaris), .pack (WARHAMMER III), .tmod (Terraria), manifest.json (Stardew Valley), .jar (Minecraft), About.xml (RimWorld), mod-info.txt (Rusted Warfare), and their .zip archives.");
            Add("status_unrecognized", "未识别到 mod", "Mod not recognized");
            Add("log_error", "出错：{0}", "Error: {0}");
            Add("status_import_error", "导入出错", "Import failed");
            Add("log_extract_fail", "解压失败：{0}", "Extraction failed: {0}");
            Add("log_rwmod_raw", "这个 .rwmod 不是标准压缩包，按原文件放进 mods 目录试试。", "This .rwmod is not a standard archive; it was placed into the mods folder as-is.");
            Add("log_skip_format", "跳过（不认识的格式）：{0}", "Skipped (unknown format): {0}");
            Add("log_skip_no_meta", "跳过（没找到 descriptor.mod / manifest.json / About.xml / mod-info.txt / .tmod / .pack / .jar / .rwmod）：{0}", "Skipped (no descriptor.mod / manifest.json / About.xml / mod-info.txt / .tmod / .pack / .jar / .rwmod): {0}");
            Add("log_fail_perm", "失败（无权限）：{0}，请右键「以管理员身份运行」本程序", "Failed (access denied): {0} — right-click the app and Run as administrator");
            Add("log_fail", "失败：{0} —— {1}", "Failed: {0} — {1}");
            Add("summary", "完成 · 共 {0} 个，成功 {1}，失败 {2}", "Done · {0} total, {1} OK, {2} failed");
            Add("log_target_missing", "没找到 {0} 的目录，请用「浏览」手动指定后再试。", "Folder for {0} not found. Use Browse to set it manually first.");
            Add("log_dir_create_fail", "目录不存在且创建失败：{0}", "Folder missing and could not be created: {0}");
            Add("err_target_unavailable", "目标目录不可用", "Target folder unavailable");
            Add("err_no_descriptor", "缺少 descriptor.mod，不是有效的群星 mod", "Missing descriptor.mod; not a valid Stellaris mod");
            Add("log_overwrite", "覆盖已有目录：{0}", "Overwriting existing folder: {0}");
            Add("log_stellaris_ok", "群星  →  {0}  已放入 mod 目录，索引 {1}", "Stellaris → {0} placed in mod folder, index {1}");
            Add("note_stardew", "已放入 Mods（需要 SMAPI）", "Placed in Mods (SMAPI required)");
            Add("note_rw", "已放入 mods（游戏内「模组」里勾选启用）", "Placed in mods (enable it in the in-game mod list)");
            Add("note_folder", "已放入 Mods（游戏内 mod 列表里勾选启用）", "Placed in Mods (enable it in the in-game mod list)");
            // Both languages use the same three-slot layout and differ only in the spacing around
            // the arrow. badge_count is identical in both tables.
            Add("log_folder_ok", "{0}  →  {1}  {2}", "{0} → {1} {2}");
            Add("where_mods", "Mods 目录", "Mods folder");
            Add("where_data", "data 目录", "data folder");
            Add("where_mc", "mods 目录（需要该版本已装 Forge / Fabric / NeoForge）", "mods folder (Forge / Fabric / NeoForge required for this version)");
            Add("where_rw", "mods 目录", "mods folder");
            Add("log_file_ok", "{0}  →  {1}  已放入 {2}", "{0} → {1} placed in {2}");
            Add("log_version_warn", "提示：这个 mod 标记支持 {0}，当前游戏是 {1}，启动器可能显示“不兼容”（一般仍能加载）。", "Note: this mod targets {0}; the current game is {1}. The launcher may mark it incompatible, but it usually still loads.");
            Add("log_refreshed", "列表已刷新。", "List refreshed.");
            Add("status_selected", "已选中 {0} 个 mod · 可删除或打开所在文件夹", "{0} mod(s) selected · delete or open folder");

            // ---- mod info formatting
            Add("badge_no_dir", "未找到目录", "Folder not found");
            Add("badge_dir_pending", "目录待创建", "Folder to be created");
            Add("badge_read_fail", "读取失败", "Read failed");
            Add("badge_count", "{0} · {1}", "{0} · {1}");
            Add("type_stellaris", "群星 mod", "Stellaris mod");
            Add("info_missing_folder", "文件夹缺失", "Folder missing");
            Add("type_no_index", "缺索引", "No index");
            Add("info_not_in_launcher", "启动器不会显示", "Not shown in launcher");
            Add("type_smapi", "SMAPI mod", "SMAPI mod");
            Add("type_other_pack", "其他 .pack", "Other .pack");
            Add("info_maybe_base", "可能含原版文件", "May contain base-game files");
            Add("type_rim", "环世界 mod", "RimWorld mod");
            Add("type_rw", "铁锈 mod", "RW mod");

            // ---- delete flow
            Add("log_select_first", "先在右侧列表里选中要删除的 mod。", "Select the mod(s) to delete in the list on the right.");
            Add("status_none_selected", "没有选中任何 mod", "No mod selected");
            Add("del_title", "删除确认", "Confirm deletion");
            // Literal \r\n pairs put the count line, the {1} text and the Recycle Bin note on
            // separate lines, with a blank line after the first.
            Add("del_msg", "确定删除以下 {0} 个 mod 吗？\r\n\r\n{1}\r\n文件会移到回收站，可以从回收站还原。", "Delete the following {0} mod(s)?\r\n\r\n{1}\r\nFiles go to the Recycle Bin and can be restored.");
            Add("log_delete_fail", "删除失败：{0} —— {1}", "Delete failed: {0} — {1}");
            Add("log_deleted", "已删除 {0} 个（已移入回收站）", "{0} deleted (moved to Recycle Bin)");
            Add("status_delete", "删除 {0} 个，失败 {1} 个", "{0} deleted, {1} failed");
            Add("log_open_fail", "打开失败：{0}", "Open failed: {0}");

            // ---- promo
            Add("log_opened", "已在浏览器打开 FenviZa —— 用一句话就能生成 mod。", "FenviZa opened in your browser — describe a mod in one sentence.");
            Add("log_opened_short", "已在浏览器打开 FenviZa。", "FenviZa opened in your browser.");
            Add("log_browser_fail", "打开浏览器失败：{0}", "Failed to open browser: {0}");

            // ---- detection steps
            Add("det_reading", "读取已知位置与 Steam 库…", "Reading known paths and Steam libraries…");
            Add("det_no_lib", "未读到 Steam 库，改用全盘扫描", "No Steam library found; scanning all drives");
            Add("det_libs", "Steam 库：{0}", "Steam libraries: {0}");
            // The leading spaces are part of the text, so these lines come out indented relative
            // to other log lines. det_known differs from det_add only by its known-path suffix.
            Add("det_known", "  ✓ {0}  →  {1}  (已知路径)", "  ✓ {0} → {1} (known path)");
            Add("det_scanning", "开始扫描磁盘（最多约 13 秒）…", "Scanning disks (up to ~13s)…");
            Add("det_done", "扫描结束：遍历 {0} 个目录，用时 {1} 秒。", "Scan done: {0} folders visited in {1}s.");
            Add("det_add", "  ✓ {0}  →  {1}", "  ✓ {0} → {1}");

            // ---- promo texts
            Add("promo_go", "去 FenviZa 创作", "Create on FenviZa");
            Add("promo_line1", "把想法说出来，", "Describe your idea,");
            Add("promo_line2", "MOD 就到手了", "and get a ready-to-use mod");
            Add("promo_desc1", "不用写代码，也不用翻教程。一句话说清你要的玩法、", "No coding or tutorials needed. Describe the gameplay,");
            Add("promo_desc2", "数值或剧情，AI 把脚本、贴图和本地化一起做完。", "values or story; the AI writes scripts, textures and localization.");
            Add("promo_url", "在浏览器打开   ·   fenviza.com", "Opens in browser · fenviza.com");
            Add("promo_what_get", "你会拿到", "You get");
            Add("promo_check", "生成前先校验，不能装的不会丢给你。", "Validated before export — broken files are not shipped to you.");
            Add("promo_what_can", "它能做什么", "What it does");
            Add("promo_t1", "一句话就可以创作出来", "Describe it in one sentence");
            Add("promo_d1", "把想要的玩法说清楚，不用懂代码和文件格式", "Describe what you want; no coding or format knowledge needed");
            Add("promo_t2", "真的会编译", "Real compilation");
            Add("promo_d2", "在沙箱里真实编译，交给你能玩的文件，不是半成品", "Compiled for real in a sandbox — playable files, not half-finished drafts");
            Add("promo_t3", "拿来就能装", "Ready to install");
            Add("promo_d3", "生成的文件拖回左边窗口，自动进对应 mods 目录", "Drag generated files back into the left window; they sort into the right mods folder");
            Add("promo_example_hint", "试试这样写一句", "Try a prompt like");
            // Quotation marks differ per language: corner brackets in the Chinese text, escaped
            // straight quotes in the English text.
            Add("promo_ex1", "「给群星加一个会吞掉恒星的黑洞文明」", "\"Add a black-hole civilization to Stellaris that eats stars\"");
            Add("promo_ex2", "「给铁锈战争加一辆能潜水的悬浮坦克」", "\"Add a submersible hover tank to Rusted Warfare\"");
            Add("promo_rest", "剩下的，交给它。", "Leave the rest to it.");
            Add("promo_games", "群星 · 战锤3 · 泰拉瑞亚 · 星露谷 · 我的世界 · 环世界 · 铁锈战争", "Stellaris · WARHAMMER III · Terraria · Stardew Valley · Minecraft · RimWorld · Rusted Warfare");
            Add("promo_esc", "按 Esc 关闭", "Press Esc to close");

            // ---- demo frame
            Add("demo_n1", "Ancient Relics 远古遗珍", "Ancient Relics");
            // Demo names carry both scripts in the Chinese table and only the English part in the
            // English table.
            Add("demo_n2", "Gigastructural Engineering 巨型结构", "Gigastructural Engineering");
            Add("demo_n3", "UI Overhaul Dynamic 界面重制", "UI Overhaul Dynamic");
            Add("demo_n4", "More Events Mod 更多事件", "More Events Mod");
            Add("demo_n5", "Tiny Outliner 迷你大纲", "Tiny Outliner");
            Add("demo_log1", "识别到 5 个群星 mod，开始导入…", "Detected 5 Stellaris mods; importing…");
            Add("demo_log2", "群星  →  Ancient Relics 已放入 mod 目录，索引 AncientRelics.mod", "Stellaris → Ancient Relics placed in mod folder, index AncientRelics.mod");
            Add("demo_log3", "群星  →  Gigastructural Engineering 已放入 mod 目录", "Stellaris → Gigastructural Engineering placed in mod folder");
        }
    }
}
