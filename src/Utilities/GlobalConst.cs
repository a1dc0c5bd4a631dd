namespace StringTool.Utilities
{
    public static class GlobalConst
    {
        /// <summary>
        /// Prefix applied to generated string keys.
        /// </summary>
        public const string KeyPrefix = "key_";

        //工作簿的名字
        public const string BaseSheet = "basestring";
        public const string ConfigSheet = "configstring";
        public const string SystemSheet = "systemstring";
        public const string PrefabSheet = "prefabstring";
        
        //字符串路径列名
        public const string Key = "key";
        
        public const string Id = "id";
        public const string Summary = "summary";
        public const string Remark = "remark";
        
        //DSL文件路径
        public const string FileSuffix = ".dsl";
        public const string DslSheet = "dslstring";
        /// <summary>
        /// Column name holding the Chinese source text, the match key between import files and the
        /// library.
        /// </summary>
        public const string Cn = "cn";
        public const string MainSheet = "main";
        public const string LocalizationFileNamePrefix = "Localization_";
        public const string LocalizationFileNameSuffix = ".xlsx";
        public struct RegexConst
        {
            /// <summary>
            /// Matches a double-quoted literal containing at least one CJK character, followed by
            /// at least one further character before its own closing quote.
            /// </summary>
            public const string RegexArg = "[\"][\\u4E00-\\u9FA5A-Za-z0-9_]*[\\u4e00-\\u9fa5]+[^\"]+[\"]";
        }
    }
}
