/*
 * Holds a fixed table that maps each UI text key to a row of translations, one column per language
 * number, and looks strings up by key and language. Get finds the row for a key, takes the column
 * for the requested language, and falls back to the first column when that column is past the end
 * of the row or holds an empty string. An unknown key comes back unchanged. Keys exposes every key
 * name. The only state is the dictionary, which is built once when the type is first used and
 * never changes afterwards.
 */
namespace NetSpeedMonitor.Core.Localization;

/// <summary>
/// Simple in-code string table. Index order: 0 = English, 1 = Arabic, 2 = French.
/// </summary>
public static class Strings
{
    /// <summary>
    /// Each row's array position is the language number that Get receives, so column order must
    /// match whatever numbering callers use. Every row here has exactly three entries. A shorter
    /// row would still work, because missing columns fall back to the first one. Keys use the
    /// dictionary's default ordinal, case-sensitive comparer, so "menu.Exit" would not find
    /// "menu.exit". Entries are added through the indexer, so a repeated key silently replaces the
    /// earlier row instead of throwing. The lang.* rows repeat each language's own name in every
    /// column, so a language always appears under its native name. Rows with {0} or {1} are
    /// returned unformatted, and the caller fills the placeholders.
    /// </summary>
    private static readonly Dictionary<string, string[]> Table = new()
    {
        ["app.name"]                = ["NetSpeed Monitor", "مراقب سرعة الإنترنت", "Moniteur de vitesse réseau"],
        ["menu.toggle"]             = ["Show/Hide Speed Monitor", "إظهار/إخفاء عداد السرعة", "Afficher/Masquer le moniteur"],
        ["menu.stats"]              = ["Network Statistics", "إحصائيات الشبكة", "Statistiques réseau"],
        ["menu.settings"]           = ["Settings", "الإعدادات", "Paramètres"],
        ["menu.reset"]              = ["Reset Statistics", "إعادة تعيين الإحصائيات", "Réinitialiser les statistiques"],
        ["menu.startup"]            = ["Start with Windows", "التشغيل مع ويندوز", "Démarrer avec Windows"],
        ["menu.about"]              = ["About", "حول البرنامج", "À propos"],
        ["menu.exit"]               = ["Exit", "خروج", "Quitter"],
        ["menu.resetpos"]           = ["Reset widget position", "إعادة موضع العداد", "Réinitialiser la position"],

        ["dash.title"]              = ["Network Statistics", "إحصائيات الشبكة", "Statistiques réseau"],
        ["tab.live"]                = ["Live", "مباشر", "En direct"],
        ["tab.usage"]               = ["Usage History", "سجل الاستهلاك", "Historique"],
        ["tab.adapters"]            = ["Adapters", "محولات الشبكة", "Adaptateurs"],
        ["live.down"]               = ["Download", "التنزيل", "Réception"],
        ["live.up"]                 = ["Upload", "الرفع", "Envoi"],
        ["live.totalDown"]          = ["Downloaded (this session)", "تم تنزيله (الجلسة الحالية)", "Reçu (cette session)"],
        ["live.totalUp"]            = ["Uploaded (this session)", "تم رفعه (الجلسة الحالية)", "Envoyé (cette session)"],
        ["live.adapter"]            = ["Active adapter", "المحول النشط", "Adaptateur actif"],
        ["live.status"]             = ["Connection status", "حالة الاتصال", "État de la connexion"],
        ["status.connected"]        = ["Connected", "متصل", "Connecté"],
        ["status.disconnected"]     = ["Disconnected", "غير متصل", "Déconnecté"],
        ["graph.title"]             = ["Real-time traffic (last 2 minutes)", "حركة البيانات الآن (آخر دقيقتين)", "Trafic en temps réel (2 dernières minutes)"],

        ["usage.today"]             = ["Today", "اليوم", "Aujourd'hui"],
        ["usage.week"]              = ["This week", "هذا الأسبوع", "Cette semaine"],
        ["usage.month"]             = ["This month", "هذا الشهر", "Ce mois-ci"],
        ["usage.total"]             = ["Total", "الإجمالي", "Total"],
        ["usage.daily"]             = ["Daily usage (last 30 days)", "الاستهلاك اليومي (آخر 30 يوم)", "Utilisation quotidienne (30 derniers jours)"],
        ["usage.date"]              = ["Date", "التاريخ", "Date"],
        ["usage.sum"]               = ["Sum", "المجموع", "Somme"],

        ["adapters.auto"]           = ["Automatic (recommended)", "تلقائي (موصى به)", "Automatique (recommandé)"],
        ["adapters.autoHint"]       = ["Counts only real adapters, so VPN and virtual traffic is never counted twice.",
                                       "يحسب الكروت الفعلية فقط، فلا يتم عد حركة الـ VPN أو الكروت الافتراضية مرتين.",
                                       "Ne compte que les adaptateurs réels : le trafic VPN/virtuel n'est jamais compté deux fois."],
        ["adapters.up"]             = ["Up", "يعمل", "Actif"],
        ["adapters.down"]           = ["Down", "متوقف", "Inactif"],
        ["adapters.vpn"]            = ["VPN", "VPN", "VPN"],
        ["adapters.virtual"]        = ["virtual", "افتراضي", "virtuel"],

        ["set.title"]               = ["Settings", "الإعدادات", "Paramètres"],
        ["set.general"]             = ["General", "عام", "Général"],
        ["set.appearance"]          = ["Appearance", "المظهر", "Apparence"],
        ["set.monitoring"]          = ["Monitoring", "المراقبة", "Surveillance"],
        ["set.position"]            = ["Widget position", "موضع العداد", "Position du widget"],
        ["set.language"]            = ["Language", "اللغة", "Langue"],
        ["lang.system"]             = ["System default", "لغة النظام", "Langue du système"],
        ["lang.en"]                 = ["English", "English", "English"],
        ["lang.ar"]                 = ["العربية", "العربية", "العربية"],
        ["lang.fr"]                 = ["Français", "Français", "Français"],
        ["set.startWithWindows"]    = ["Start automatically with Windows", "التشغيل تلقائياً مع ويندوز", "Démarrer automatiquement avec Windows"],
        ["set.startMinimized"]      = ["Start minimized to tray (don't open the dashboard)", "البدء مصغراً بجوار الساعة (دون فتح لوحة الإحصائيات)", "Démarrer réduit (sans ouvrir le tableau de bord)"],
        ["set.minimizeToTray"]      = ["Minimize to tray", "التصغير إلى منطقة الإشعارات", "Réduire dans la zone de notification"],
        ["set.dblClick"]            = ["Open dashboard on double-click", "فتح لوحة الإحصائيات بالنقر المزدوج", "Ouvrir le tableau de bord par double-clic"],
        ["set.theme"]               = ["Theme", "السمة", "Thème"],
        ["theme.system"]            = ["System", "النظام", "Système"],
        ["theme.dark"]              = ["Dark", "داكن", "Sombre"],
        ["theme.light"]             = ["Light", "فاتح", "Clair"],
        ["set.font"]                = ["Font", "الخط", "Police"],
        ["set.fontSize"]            = ["Font size", "حجم الخط", "Taille de police"],
        ["set.downColor"]           = ["Download color", "لون التنزيل", "Couleur de réception"],
        ["set.upColor"]             = ["Upload color", "لون الرفع", "Couleur d'envoi"],
        ["set.bgColor"]             = ["Background color", "لون الخلفية", "Couleur d'arrière-plan"],
        ["set.bgDefault"]           = ["Theme default", "حسب السمة", "Selon le thème"],
        ["set.transparent"]         = ["Transparent background", "خلفية شفافة", "Arrière-plan transparent"],
        ["set.opacity"]             = ["Background opacity", "شفافية الخلفية", "Opacité de l'arrière-plan"],
        ["set.layout"]              = ["Layout", "التخطيط", "Disposition"],
        ["layout.h"]                = ["Horizontal", "أفقي", "Horizontale"],
        ["layout.v"]                = ["Vertical", "رأسي", "Verticale"],
        ["set.width"]               = ["Widget width (0 = automatic)", "عرض العداد (0 = تلقائي)", "Largeur du widget (0 = auto)"],
        ["set.refresh"]             = ["Refresh interval", "معدل التحديث", "Intervalle d'actualisation"],
        ["set.unit"]                = ["Speed unit", "وحدة السرعة", "Unité de vitesse"],
        ["unit.bytes"]              = ["Bytes (KB/s, MB/s)", "بايت (KB/s, MB/s)", "Octets (Ko/s, Mo/s)"],
        ["unit.bits"]               = ["Bits (Kbps, Mbps)", "بت (Kbps, Mbps)", "Bits (Kbps, Mbps)"],
        ["set.precision"]            = ["Decimal places", "عدد الخانات العشرية", "Décimales"],
        ["set.showDown"]            = ["Show download speed", "إظهار سرعة التنزيل", "Afficher la vitesse de réception"],
        ["set.showUp"]              = ["Show upload speed", "إظهار سرعة الرفع", "Afficher la vitesse d'envoi"],
        ["set.adapterAuto"]         = ["Choose the adapter automatically", "اختيار المحول تلقائياً", "Choisir l'adaptateur automatiquement"],
        ["set.adapter"]             = ["Adapter", "المحول", "Adaptateur"],
        ["set.autoPos"]             = ["Align to the taskbar automatically", "المحاذاة تلقائياً مع شريط المهام", "Aligner automatiquement sur la barre des tâches"],
        ["set.lockPos"]             = ["Lock position (no dragging)", "قفل الموضع (منع السحب)", "Verrouiller la position"],
        ["set.alwaysTop"]           = ["Always on top (manual position)", "دائماً في المقدمة (الموضع اليدوي)", "Toujours au premier plan (position manuelle)"],
        ["set.posX"]                = ["Manual X (px)", "الموضع الأفقي X (بكسل)", "X manuel (px)"],
        ["set.posY"]                = ["Manual Y (px)", "الموضع الرأسي Y (بكسل)", "Y manuel (px)"],
        ["set.posHint"]             = ["Tip: untick automatic alignment, then drag the widget with the mouse.",
                                       "ملحوظة: ألغِ المحاذاة التلقائية ثم اسحب العداد بالماوس.",
                                       "Astuce : désactivez l'alignement automatique puis faites glisser le widget."],

        ["btn.ok"]                  = ["OK", "موافق", "OK"],
        ["btn.cancel"]              = ["Cancel", "إلغاء", "Annuler"],
        ["btn.apply"]               = ["Apply", "تطبيق", "Appliquer"],
        ["btn.choose"]              = ["Choose…", "اختيار…", "Choisir…"],
        ["btn.default"]             = ["Default", "الافتراضي", "Par défaut"],

        ["about.text"]              = ["A lightweight real-time network speed monitor for the Windows taskbar.\nNo telemetry. All data stays on this PC.",
                                       "عداد خفيف لسرعة الإنترنت لحظة بلحظة بجوار ساعة ويندوز.\nبدون أي تتبع. كل البيانات تبقى على جهازك.",
                                       "Un moniteur de vitesse réseau léger pour la barre des tâches Windows.\nAucune télémétrie. Toutes les données restent sur ce PC."],
        ["about.company"]           = ["Example Software House",
                                       "شركة مثال للبرمجيات",
                                       "Société Exemple Logiciels"],
        ["about.edition"]           = ["2026 Edition", "إصدار 2026", "Édition 2026"],
        ["about.website"]           = ["Visit our website", "زيارة موقعنا", "Visiter notre site web"],
        ["about.facebook"]          = ["Facebook page", "صفحتنا على فيسبوك", "Page Facebook"],
        ["btn.close"]               = ["Close", "إغلاق", "Fermer"],
        ["about.version"]           = ["Version {0}", "الإصدار {0}", "Version {0}"],
        ["reset.confirm"]           = ["Reset all statistics and usage history?", "هل تريد إعادة تعيين كل الإحصائيات وسجل الاستهلاك؟", "Réinitialiser toutes les statistiques et l'historique ?"],
        ["already.running"]         = ["NetSpeed Monitor is already running.", "البرنامج يعمل بالفعل.", "NetSpeed Monitor est déjà en cours d'exécution."],
        ["tray.tooltip"]            = ["↓ {0}   ↑ {1}", "↓ {0}   ↑ {1}", "↓ {0}   ↑ {1}"],
    };

    /// <summary>Localized string; falls back to English, then to the key.</summary>
    public static string Get(string key, int lang)
    {
        // A key that is not in the table is returned as-is instead of throwing, so a missing entry
        // shows its raw key in the interface. For example, Get("menu.unknown", 1) returns
        // "menu.unknown" regardless of the language number.
        if (!Table.TryGetValue(key, out var row))
            return key;
        // A language number at or beyond the row length yields an empty string rather than reading
        // outside the array. For example, with a three-entry row, lang 3 gives "" here, and that
        // empty result then falls through to the first column below.
        string value = lang < row.Length ? row[lang] : "";
        // The empty-string check covers two cases: a language index that was out of range above,
        // and a translation left blank in the table. Either way the first column is used instead.
        // A null entry would be treated the same way. Only a non-empty translation is returned
        // directly; for example, Get("menu.exit", 2) returns "Quitter" here.
        if (!string.IsNullOrEmpty(value))
            return value;
        // The first column is the final fallback and is returned even if it is itself empty,
        // because nothing further is checked. For example, Get("menu.exit", 7) takes the
        // out-of-range path above, gets "", and returns "Exit".
        return row[0];
    }

    /// <summary>All known keys.</summary>
    public static IEnumerable<string> Keys => Table.Keys;
}
