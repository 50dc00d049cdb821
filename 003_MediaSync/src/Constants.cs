/*
 * Holds fixed string values shared across the program: the help topic identifiers for the sync
 * settings wizard pages and, in DefaultFileExtensions, the built-in file extension lists of the
 * Images, Music, Videos and Documents categories.
 */
namespace MediaSync
{
    public static class Constants
    {
        /// <summary>
        /// Help topic identifiers, one per wizard page. For the selection and summary pages the
        /// value drops the Page suffix that the field name carries, so the value, not the field
        /// name, is the identifier.
        /// </summary>
        public static readonly string HelpTopic_SyncSettingsWizard_CategorySelectionPage = "MediaSync_SyncSettingsWizard_CategorySelection";
        public static readonly string HelpTopic_SyncSettingsWizard_CategoryPageImages = "MediaSync_SyncSettingsWizard_CategoryPageImages";
        public static readonly string HelpTopic_SyncSettingsWizard_CategoryPageMusic = "MediaSync_SyncSettingsWizard_CategoryPageMusic";
        public static readonly string HelpTopic_SyncSettingsWizard_CategoryPageVideos = "MediaSync_SyncSettingsWizard_CategoryPageVideos";
        public static readonly string HelpTopic_SyncSettingsWizard_CategoryPageDocuments = "MediaSync_SyncSettingsWizard_CategoryPageDocuments";
        public static readonly string HelpTopic_SyncSettingsWizard_CategoryPageDefault = "MediaSync_SyncSettingsWizard_CategoryPageDefault";
        public static readonly string HelpTopic_SyncSettingsWizard_SummaryPage = "MediaSync_SyncSettingsWizard_Summary";


        /// <summary>
        /// Extensions are listed in lowercase and without a leading dot. There is no list for
        /// ProfileType.Default, whose title reads All Files.
        /// </summary>
        public static class DefaultFileExtensions
        {
            /// <summary>
            /// static readonly fixes only the array reference. Its elements can still be reassigned
            /// at runtime, and any change is seen by every reader, so treat the contents as
            /// constant.
            /// </summary>
            public static readonly string[] Images = new string[] {"jpg", "jpeg", "jpe", "jfif", "jp2", "jpc", "j2c", "j2k", "jpx", "tif", "tiff", "raw", "dng", "gif", "giff", "bmp", "png", "svg", "exif", 
                "cpt", "xcf", "gbr", "gpl", "mac", "pct", "pdb", "pdd", "psd", "psb", "pspimage", "psp", "ai", "cdr", "cmx", "des", "design", "dwg", "dwf", "dxf", "fh1", "fh2", "fh3", 
                "fh4", "fh5", "fh6", "fh7", "fh8", "fh9", "fh10", "fh11", "sxd", "odg", "wmf", "3ds", "pdn", "cgm", "gbr", "ger", "stp", "ami", "ani", "apx", "brk", "bw", "cal", "cals", "cbr", "cbz", "dds", 
                "exr", "fpx", "fxo", "fxs", "ico", "iff", "ilbm", "lbm", "ppm", "pnm", "pgm", "pfm", "pam", "kdc", "koa", "miff", "msk", "pat", "pcd", "pcx", "pic", "pld", "qti", "qtif", "rgb", "rgba", "rgbe", "sgi", 
                "tga", "bpx", "icb", "pix", "thm", "webp", "jxr", "wdp", "hdp", "yuv", "dgn", "dvg", "dxf", "emf", "xar", "blend", "3d", "skp"};

            /// <summary>
            /// Entries may repeat across lists, e.g. fla is in both Music and Videos, so an
            /// extension can belong to more than one category.
            /// </summary>
            public static readonly string[] Music = new string[] {"aif", "aiff", "aifc", "ief", "snd", "wav", "opus", "asx", "mid", "midi", "rmi", "m4a", "aac", "flac", "fla", "ggf", "ogg", "ape", "ra", "ram", "mka", "wma", 
                "wpl", "ac3", "mp1", "mp2", "mpa", "mp3", "m3u", "amr", "pcm", "au", "pac", "ofr", "osq", "tta", "wv", "wvc", "mod", "mpc", "mp+", "mpp", "shn", "vqf"};

            public static readonly string[] Videos = new string[] {"aaf", "3gp", "asf", "avchd", "avi", "divx", "xvid", "flv", "fla", "flr", "m1v", "m2v", "m4v", "mkv", "mk3d", "mks", "mpg", "mpeg", "mpe", "mp4", "mts", "m2ts", "mov", "ogv", 
                "qt", "rm", "sol", "svi", "swf", "vob", "wmv", "wrap"};

            public static readonly string[] Documents = new string[] {"csv", "log", "chm", "dbk", "doc", "docx", "dot", "dotx", "epub", "gdoc", "htm", "html", "xhtm", "xhtml", "hwp", "hwpml", "lwp", "mcw", "mobi", "mbp", 
                "msg", "nb", "nbp", "odm", "odt", "ott", "sxw", "stw", "fodt", "uot", "ods", "ots", "sxc", "stc", "uos", "pages", "pap", "pda", "pdax", "pdf", "pps", "ppsx", "ppt", "pptx", "pptm", "ppz", "pot", "potx", "potm", "quox", "rpt", "rtf", "txt", "text", "tex", "uoml", "wpd", "wps", "wpt", "wrd", "wrf", 
                "wri", "xls", "xlsx", "xml", "xslt"};
        }
    }
}
