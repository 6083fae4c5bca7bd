/*
 * Declares the contracts the modules share: interfaces for request handlers, access rules, path
 * resolvers, filters, log sinks, conditions, directives and handler configuration, plus the enums,
 * operator strings and small structs they pass around. Many enums number their first members
 * explicitly and leave the rest to the C# rule that an unnumbered member takes the previous value
 * plus one, so those values depend on declaration order. Some enums also hold aliases that share a
 * number with another member, and such pairs compare equal.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core;
using Http;

namespace ApeModules
{
    internal interface IRequestHandler
    {
        bool IsActive();
        /// <summary>
        /// Returns an int and hands a second result back through the ref string, so the caller must
        /// pass an initialized variable.
        /// </summary>
        int ResolveDirective( IRequestContext context, string directive, List<RewriteMap> maps, ref string result );
    }

    internal interface IAccessRule
    {
        bool MatchRule( string name, string value, GroupList groups );
    }

    internal interface IPathResolver
    {
        string RewritePath( IRequestContext context, string path );
    }

    internal interface IRequestFilter
    {
        bool TryApply( IRequestContext context, ref bool handled );
        bool IsReady();
        string GetDescription();
    }

    internal enum AccessMode
    {
        Default = 0,
        Allow = 1,
        Deny = 2,
        Require = 3,
    }

    internal interface ILogSink
    {
        void Initialize( IRequestContext context );
        bool Write( IRequestContext context, int level, string source, string message, long timestamp );
    }

    /// <summary>
    /// Netscape, Rfc2109 and Rfc2965 follow Fatal = 3 and so take 4, 5 and 6; inserting a member
    /// before them shifts their values.
    /// </summary>
    internal enum ErrorLevel
    {
        None = 0,
        Warning = 1,
        Error = 2,
        Fatal = 3,
        Netscape,
        Rfc2109,
        Rfc2965,
    }

    /// <summary>
    /// The unnumbered members continue from GreaterOrEqual = 5: None is 6, Operand 7, OpenParen 8,
    /// CloseParen 9, And 10, Or 11.
    /// </summary>
    internal enum ComparisonKind
    {
        Equal = 0,
        NotEqual = 1,
        Less = 2,
        LessOrEqual = 3,
        Greater = 4,
        GreaterOrEqual = 5,
        None,
        Operand,
        OpenParen,
        CloseParen,
        And,
        Or,
    }

    /// <summary>
    /// Mime = 12, so None is 13 and the match kinds run from EqualityMatch = 14 to ContainMismatch
    /// = 25.
    /// </summary>
    internal enum SourceKind
    {
        Header = 0,
        Variable = 1,
        Path = 2,
        Method = 3,
        Query = 4,
        Cookie = 5,
        Agent = 6,
        Host = 7,
        Referer = 8,
        Port = 9,
        Scheme = 10,
        Env = 11,
        Mime = 12,
        None,
        EqualityMatch,
        EqualityMismatch,
        LessMatch,
        LessOrEqualMatch,
        GreaterMatch,
        GreaterOrEqualMatch,
        RegExpMatch,
        RegExpMismatch,
        StartWithMatch,
        EndWithMatch,
        ContainMatch,
        ContainMismatch,
        /// <summary>
        /// Each alias below shares its target's value, so Equal and EqualityMatch are both 14 and
        /// Contains and RegExpMatch are both 20; a switch cannot list both names of one pair as
        /// separate cases.
        /// </summary>
        Equal = EqualityMatch,
        NotEqual = EqualityMismatch,
        Less = LessMatch,
        LessOrEqual = LessOrEqualMatch,
        Greater = GreaterMatch,
        GreaterOrEqual = GreaterOrEqualMatch,
        Contains = RegExpMatch,
        NotContains = RegExpMismatch,
        StartsWith = StartWithMatch,
        EndsWith = EndWithMatch,
        EndsWithShort = ContainMatch,
        StartsWithShort = ContainMismatch,
    }

    /// <summary>
    /// Name, Value and Logical continue after Failed = 3 as 4, 5 and 6.
    /// </summary>
    internal enum ResultState
    {
        None = 0,
        Running = 1,
        Done = 2,
        Failed = 3,
        Name,
        Value,
        Logical,
    }

    /// <summary>
    /// Several tokens are prefixes of others ('&lt;' of '&lt;=', '&gt;' of '&gt;=', '.' and '-' of
    /// '.-' and '-.'), so any matching against these strings has to try the longer token first.
    /// </summary>
    internal static class OperatorTokens
    {
        public const string AndOperator = "and";
        public const string OrOperator = "or";
        public const string EqualsOperator = "=";
        public const string NotEqualsOperator = "!=";
        public const string LessThanOperator = "<";
        public const string LessThanOrEqualOperator = "<=";
        public const string GreaterThanOperator = ">";
        public const string GreaterThanOrEqualOperator = ">=";
        public const string MatchOperator = "~";
        public const string NotMatchOperator = "!~";
        public const string DotDashOperator = ".-";
        public const string DashDotOperator = "-.";
        public const string DotOperator = ".";
        public const string DashOperator = "-";
    }

    /// <summary>
    /// Flags enum: Read | Write is 3, and None (0) means neither bit is set.
    /// </summary>
    [Flags]
    internal enum AccessFlags
    {
        None = 0,
        Read = 1,
        Write = 2,
    }

    internal enum TokenKind
    {
        Start = 0,
        End = 1,
        Word = 2,
        Number = 3,
        Quoted = 4,
        Symbol = 5,
    }

    internal struct TokenSpec
    {
        public TokenKind Kind;
        public string Text;
    }

    /// <summary>
    /// A 128-bit value held as two 64-bit halves.
    /// </summary>
    internal struct Hash128
    {
        public ulong Low;
        public ulong High;
    }

    internal enum MatchKind
    {
        Exact = 0,
        Prefix = 1,
        Suffix = 2,
    }

    internal enum TextComparison
    {
        Ordinal = 0,
        IgnoreCase = 1,
        Culture = 2,
    }

    internal interface IMatchRule
    {
        double Weight { get; set; }
        MatchKind Kind { get; set; }
        Regex Pattern { get; set; }
    }

    internal interface INamedValue
    {
        bool Enabled { get; set; }
        string Value2 { get; set; }
        string Limit { get; set; }
    }

    internal interface IConditionFactory
    {
        ICondition CreateCondition( ComparisonKind kind );
        ICondition CreateConditionFor( string name, string value, SourceKind source );
    }

    internal interface IConditionSet
    {
        Dictionary<string, INamedValue> NamedConditions { get; }
        ICollection<ICondition> Conditions2 { get; }
        bool TryEvaluate( IRequestContext context, out IList<string> results );
        CachePolicyFlags Rank { get; set; }
    }

    internal interface ICondition
    {
        ComparisonKind Kind { get; }
    }

    internal interface IDirective
    {
        string Path { get; set; }
        string Format { get; set; }
        bool IsBuffered { get; set; }
        string Label { get; set; }
        IDirective Clone();
        void Apply( string value, IRequestContext context );
    }

    /// <summary>
    /// allow and deny continue after Replace = 2 as 3 and 4.
    /// </summary>
    internal enum MergeMode
    {
        Skip = 0,
        Merge = 1,
        Replace = 2,
        allow,
        deny,
    }

    /// <summary>
    /// env, all and name take 3, 4 and 5 after Nested = 2.
    /// </summary>
    internal enum ScopeKind
    {
        Global = 0,
        Local = 1,
        Nested = 2,
        env,
        all,
        name,
    }

    /// <summary>
    /// Request and Response take 3 and 4 after Disable = 2.
    /// </summary>
    internal enum HandlerMode
    {
        Inherit = 0,
        Override = 1,
        Disable = 2,
        Request,
        Response,
    }

    /// <summary>
    /// OnSuccess, Always and None take 3, 4 and 5 after File = 2.
    /// </summary>
    internal enum MatchScope
    {
        Global = 0,
        Directory = 1,
        File = 2,
        OnSuccess,
        Always,
        None,
    }

    internal enum CacheMode
    {
        None = 0,
        Memory = 1,
        Disk = 2,
    }

    internal interface IHandlerConfig
    {
        string Pattern2 { get; set; }
        string HeaderName { get; set; }
        HandlerMode Mode2 { get; set; }
        MatchScope Condition { get; set; }
        string Value { get; set; }
        CachePolicyFlags Capabilities { get; set; }
        bool Matches( CachePolicyFlags flags );
        bool IsStatusAllowed( int statusCode );
        void Configure( IRequestContext context, TemplateProcessor processor );
    }

    /// <summary>
    /// The second run of members reuses the numbers 0 to 6, so NoFault equals Emergency and
    /// BaseName equals Info; when several names share a value, Enum.ToString may return any one of
    /// them.
    /// </summary>
    internal enum LogSeverity
    {
        Unknown = -1,
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Info = 6,
        Debug = 7,
        NoFault = 0,
        Miscapitalization = 1,
        Transposition = 2,
        Missingcharacter = 3,
        Extracharacter = 4,
        Mistyping = 5,
        BaseName = 6,
    }

    /// <summary>
    /// Forbidden and Gone carry their HTTP status numbers 403 and 410, unlike the small state
    /// values before them.
    /// </summary>
    internal enum ResponseCode
    {
        Default = 0,
        Pending = 1,
        Done = 2,
        Forbidden = 403,
        Gone = 410,
    }
}
