/*
 * Turns model source text into a syntax tree: Lexer splits the text into positioned tokens, Parser
 * builds a V4Polychoron by recursive descent, and the FromText methods report failures with line,
 * column and the offending source line. The lexer tries its regex rules in order at the current
 * position and keeps the first that matches exactly there, so rule order decides ties such as an
 * axis name versus an ordinary name. The parser walks the token array with a single cursor, reads
 * one token ahead only to tell calls, assignments and references apart, and throws ParseException
 * at the first error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenvatro.DXManager;
using System.Windows.Shapes;
using System.Windows;

namespace FourthView
{
    public static class PolychoronReader
    {
        /// <summary>
        /// Pairs a pattern with the action run on a match; the action receives the match, the
        /// zero-based line and the one-based column.
        /// </summary>
        class RegexAction
        {
            const RegexOptions option = RegexOptions.Singleline | RegexOptions.IgnoreCase;
            public Regex Regex;
            public Action<Match, int, int> MatchAction;

            public RegexAction(string regex, Action<Match, int, int> action)
            {
                Regex = new Regex(regex, option);
                MatchAction = action;
            }
        }
        /// <summary>
        /// Matches CRLF, a lone CR or a lone LF, so each counts as exactly one line break.
        /// </summary>
        static Regex newLine = new Regex("\r\n?|\n", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Shared buffer the rule actions append to; Lexer clears it at the start of each call and
        /// returns its contents as a new array.
        /// </summary>
        static List<Token> tokens = new List<Token>();

        /// <summary>
        /// Order matters: whitespace and comments are dropped first, so '/' followed by '/' or '*'
        /// is taken as a comment before the math-symbol rule can claim it, and the axis rule
        /// precedes the name rule.
        /// </summary>
        static RegexAction[] lexerRegex = new[]{
            new RegexAction("(\\s)+",(m,l,i)=>{
                //見つけたのが空白空文字列だけだった場合、何もしない。
            }),
            new RegexAction(@"(//.*?[\n\r])|(/\*.*?\*/)|(/[/*].*?$)",(m,l,i)=>{
                //対応する終了記号(*/)が見つからない場合ファイル終端までコメントアウトされる
            }),
            new RegexAction("[()\\[\\]\\{\\}\\<\\>,=]",(m,l,i)=>{
                // The token type is the character's position in the delimiter string, so TokenType
                // must list these ten kinds first in this order; e.g. '{' sits at 4 and becomes
                // TokenType 4.
                tokens.Add(new Token((TokenType)"()[]{}<>,=".IndexOf(m.Value[0]),m.Value,l,i));
            }),//区切り文字の切り出し

            new RegexAction("[-/+*%#^]",(m,l,i)=>{
                tokens.Add(new Token(TokenType.MathSymbol,m.Value,l,i));
            }),

            new RegexAction("\".*?\"",(m,l,i)=>{
                // Quoted text becomes a Name token with its quotes removed; with Singleline it may
                // span lines.
                tokens.Add(new Token(TokenType.Name,m.Value.Trim('"'),l,i));
            }),
            new RegexAction("(?<![w-z])[w-z]{4}(?![w-z])",(m,l,i)=>{
                // Exactly four letters from w to z not touching another such letter, e.g. xyzw, or
                // XWYZ since case is ignored; xyzwx has five and falls through to the name rule.
                tokens.Add(new Token(TokenType.Axis,m.Value,l,i));
            }),
            new RegexAction("[_a-z][_a-z0-9]*",(m,l,i)=>{
                tokens.Add(new Token(TokenType.Name,m.Value,l,i));
            }),
            new RegexAction(@"([0-9]*[.])?[0-9]+",(m,l,i)=>{
                // Accepts 3, 1.5 and .5; in 2. only the 2 is taken and the dot goes to the
                // catch-all rule.
                tokens.Add(new Token(TokenType.Factor,m.Value,l,i));
            }),
            new RegexAction(".",(m,l,i)=>{
                //想定外の文字が出てきたら無視(構文解析でエラーが出る)
            })
        };

        /// <summary>
        /// lines holds the start offset of every line plus the text length as a final entry; e.g.
        /// a, newline, b gives 0, 2, 3, so line k spans lines[k] up to lines[k+1].
        /// </summary>
        static Token[] Lexer(string source,out int[] lines)
        {
            tokens.Clear();
            int i = 0;
            lines = Enumerable.Repeat(0, 1).Concat(newLine.Matches(source).OfType<Match>().Select(m=>m.Index + m.Length)).Concat(Enumerable.Repeat(source.Length, 1)).ToArray();
            int l = 0,j=0;
            while (i < source.Length)
            {
                foreach(var item in lexerRegex)
                {
                    // Match searches forward from i, so a hit counts only when it begins exactly
                    // at i; every rule needs at least one character and the catch-all accepts any,
                    // so i always advances.
                    var m=item.Regex.Match(source, i);
                    if (m.Success&&m.Index==i)
                    {
                        // Finds the line containing i by linear scan; the column is 1-based, so a
                        // line's first character is column 1.
                        for (int k = 1; k < lines.Length; k++)
                        {
                            if(lines[k-1]<=i&&i<lines[k])
                            {
                                l = k - 1;
                                j = i - lines[k - 1] + 1;
                                break;
                            }
                        }
                        item.MatchAction(m,l,j);
                        i += m.Length;
                        break;
                    }
                }
            }
            tokens.Add(new Token(TokenType.EOF, "", lines.Length - 2, source.Length - lines[lines.Length - 2] + 1));
            return tokens.ToArray();
        }

        /// <summary>
        /// Shows a message box on a syntax error and returns null; only ParseException is caught,
        /// and the tree is returned without conversion.
        /// </summary>
        public static V4Polychoron FromText(string source)
        {
            int[] lines;
            var lexer = Lexer(source,out lines);
            Parser parser = new Parser(lexer);
            V4Polychoron p = null;
            try
            {
                p = parser.Parse();
            }catch(ParseException e)
            {
                var l = e.Token.Line;
                var c = e.Token.Index;
                // The quoted source runs from the line's start offset to the next one, so it
                // includes the line's own break.
                MessageBox.Show(string.Format(
                    "【文法エラー】\n\n" +
                    "{3}\n\n======================\n" +
                    "行:{0}, 列:{1}\n" +
                    "原文：{2}",
                    l + 1, c, source.Substring(lines[l], lines[l + 1] - lines[l]),
                    e.Message),
                    "4th View",MessageBoxButton.OK,MessageBoxImage.Hand);
            }
            return p;
        }
        /// <summary>
        /// Returns null with errors filled in on failure, or the built solid with errors empty; a
        /// V4Exception raised while building is reported as a runtime error at that node's
        /// position.
        /// </summary>
        public static Polychoron FromText(string source,out string errors)
        {
            int[] lines;
            var lexer = Lexer(source, out lines);
            Parser parser = new Parser(lexer);
            errors = "";
            Polychoron p = null;
            try
            {
                p = parser.Parse().GetPolychoron();
            }
            catch (ParseException e)
            {
                var l = e.Token.Line;
                var c = e.Token.Index;
                errors = string.Format(
                    "【文法エラー】\n\n" +
                    "{3}\n\n======================\n" +
                    "行:{0}, 列:{1}\n" +
                    "原文：{2}",
                    l + 1, c, source.Substring(lines[l], lines[l + 1] - lines[l]),
                    e.Message);
            }
            catch(V4Exception e)
            {
                var l = e.Node.Line;
                var c = e.Node.Index;
                errors = string.Format(
                    "【実行時エラー】\n\n" +
                    "{3}\n\n======================\n" +
                    "行:{0}, 列:{1}\n" +
                    "原文：{2}",
                    l + 1, c, source.Substring(lines[l], lines[l + 1] - lines[l]),
                    e.Message);
            }
            return p;
        }
    }


    /// <summary>
    /// 構文解析時に吐かれる例外
    /// </summary>
    class ParseException : ApplicationException
    {
        /// <summary>
        /// Keeps the token where parsing failed so FromText can report its line and column.
        /// </summary>
        readonly Token _obj;
        public ParseException(Token source, string message):base(message)
        {
            _obj = source;
        }

        public Token Token
        {
            get { return _obj; }
        }
    }
    /// <summary>トークン構造体</summary>
    public struct Token
    {
        public TokenType Type;
        /// <summary>トークンの文字列</summary>
        public string Content;
        /// <summary>行数</summary>
        public int Line;
        /// <summary>列数</summary>
        public int Index;

        public Token(TokenType type, string content, int line, int index)
        {
            Type = type;
            Content = content;
            Line = line;
            Index = index;
        }

        public override string ToString()
        {
            // Shows the content, then the type in parentheses, then (line, column), separated by
            // tabs.
            return string.Format("{0}\t({2}, {3})\t({1})",Content,Type,Line,Index);
        }
    }

    /// <summary>
    /// Recursive-descent parser over a token array ending in EOF; each Get method starts at now and
    /// leaves now on the first token it did not use.
    /// </summary>
    class Parser
    {
        //このクラスが参照する単語(トークン)の配列
        Token[] tokens;
        //現在読み込み中のトークン配列のインデックス
        int index;
        /// <summary>現在読み込み中のトークン</summary>
        private Token now;
        public Parser(Token[] tokens)
        {
            this.tokens = tokens;
            index = 0;
            // tokens[0] always exists, since the lexer appends EOF even for empty text.
            now = tokens[0];
        }

        /// <summary>
        /// At top level the name cell, in any case, opens a cell block; anything else is read as an
        /// expression, and either may be preceded by tags.
        /// </summary>
        public V4Polychoron Parse()
        {
            var pol = new V4Polychoron();
            while (!TypeIs(TokenType.EOF))
            {
                var tags = GetTag();
                //ifは数学の条件文と構文解析器のifで分離し難くなるので言語に組み込まない

                if (TypeIs(TokenType.Name) && ContentLow == "cell")
                {
                    pol.Add(AddTag(tags,GetCell()));
                }
                else
                {
                    pol.Add(AddTag(tags, GetExpression()));
                }//その他の式
            }
            return pol;
        }//Polychoronはcell、変数の代入、その他の式からなる

        public V4Node GetCell()
        {
            var cell = new V4Cell(now);
            Next();
            IsExistAndEnter(TokenType.LeftBrace, "ブロックの始まり( { )");

            // Stopping at EOF as well keeps an unclosed block from looping; the closing check that
            // follows then raises the error.
            while (!TypeIs(TokenType.RightBrace, TokenType.EOF))
            {
                var tags = GetTag();
                //復習：cellブロックはedge、face、座標変数名、その他の式からなる
                if (TypeIs(TokenType.Name))
                {
                    if (ContentLow == "edge")
                    {
                        cell.Add(AddTag(tags,GetEdges()));
                    }
                    else if (ContentLow == "face")
                    {
                        cell.Add(AddTag(tags,GetFaces()));
                    }
                    else
                    {
                        // A name other than edge or face goes through GetIdentifier, which may
                        // yield a call, an assignment or a reference.
                        cell.Add(AddTag(tags,GetIdentifier()));
                    }
                }
                else
                {
                    cell.Add(AddTag(tags,GetExpression()));
                }
            }
            IsExistAndEnter(TokenType.RightBrace, "ブロックの終わり( } )");
            return cell;
        }
        public V4Node GetEdges()
        {
            var edges = new V4Edges(now);
            Next();
            IsExistAndEnter(TokenType.LeftBrace, "ブロックの始まり( { )");
            while (!TypeIs(TokenType.RightBrace, TokenType.EOF))
            {
                var tags = GetTag();
                // 先にカンマが出ているセルの場合だけ、フォーマットにより辺の指定の後にカンマが省略できる
                if (TypeIs(TokenType.Comma))
                {
                    // Commas become separator nodes in the edge list rather than being discarded.
                    edges.Add(AddTag(tags,new V4Separator(now)));
                    Next();
                    continue;
                }
                edges.Add(AddTag(tags,GetExpression()));
            }
            IsExistAndEnter(TokenType.RightBrace, "ブロックの終わり( } )");
            return edges;
        }
        public V4Node GetFaces()
        {
            var faces = new V4FaceList(now);
            Next();
            IsExistAndEnter(TokenType.LeftBrace, "ブロックの始まり( { )");
            //復習：Faceリストは面、関数からなる。
            while (!TypeIs(TokenType.RightBrace, TokenType.EOF))
            {
                // start detects an iteration that consumed nothing; without the check below, a
                // stray token would loop forever.
                var start = index;
                var tags = GetTag();//面にタグをつけることができる

                if (TypeIs(TokenType.Name) && ContentLow == "polygon")
                {
                    faces.Add(AddTag(tags,GetFunction()));
                }
                else
                {
                    // GetFace returns an empty face when no value starts here, and that face is
                    // still added before the break.
                    faces.Add(AddTag(tags,GetFace()));//なので、ここにも处理を分けておく
                }
                if (TypeIs(TokenType.Comma))
                {
                    Next();
                    continue;
                }
                if (index == start)
                {
                    break;//面にならないトークンは閉じ括弧の確認でエラーにする
                }

            }
            IsExistAndEnter(TokenType.RightBrace, "ブロックの終わり( } )");
            return faces;
        }
        public V4Node GetFace()
        {
            var face = new V4Face(now);
            // Collects consecutive expressions until a token that cannot start one; a face cannot
            // begin with an axis or a vector, and the exact-case polygon check stops before a
            // following polygon call.
            while (TypeIs(TokenType.Factor, TokenType.MathSymbol, TokenType.LeftParenthesis, TokenType.Name) && this.Content!="polygon")
            {//始まり(Name == variant)
                face.Add(GetExpression());
            }
            return (face);
        }
        public V4Node GetExpression()
        {
            return (GetAddSub());
        }
        /// <summary>
        /// Lowest precedence, left-associative: 1-2-3 parses as (1-2)-3, and '#' ranks with + and
        /// -.
        /// </summary>
        public V4Node GetAddSub()
        {
            var left = GetMulDiv();
            while (TypeIs(TokenType.MathSymbol) && "+-#".Contains(Content))
            {
                left = new V4BinaryOperation(GetAndNext(), left, GetMulDiv());
            }
            return left;
        }
        /// <summary>
        /// Binds tighter than + - #, so 1+2*3 parses as 1+(2*3).
        /// </summary>
        public V4Node GetMulDiv()
        {
            var left = GetPow();
            while (TypeIs(TokenType.MathSymbol) && "*/%".Contains(Content))
            {
                left = new V4BinaryOperation(GetAndNext(), left, GetPow());
            }
            return (left);
        }
        /// <summary>
        /// The right side recurses into GetPow, making ^ right-associative: 2^3^2 is 2^(3^2) = 512;
        /// the inner call consumes every following ^, so this loop runs at most once.
        /// </summary>
        public V4Node GetPow()
        {
            var left = GetPrefix();
            while (Content == "^")
            {
                left = new V4BinaryOperation(GetAndNext(), left, GetPow());
            }
            return left;
        }
        /// <summary>
        /// Prefix signs bind tighter than ^ because GetPow calls this for its operands: -2^2 parses
        /// as (-2)^2.
        /// </summary>
        public V4Node GetPrefix()
        {
            if (TypeIs(TokenType.MathSymbol) && "+-#".Contains(Content))
            {
                return new V4UnaryOperation(GetAndNext(),GetPrefix());
            }
            else
            {
                return GetTerm();
            }
        }
        public V4Node GetTerm()
        {
            switch (now.Type)
            {
                case TokenType.Axis:
                    return new V4Axis(GetAndNext());
                case TokenType.Factor:
                    return new V4Factor(GetAndNext());
                case TokenType.Name:
                    return GetIdentifier();
                case TokenType.LeftBracket:
                    return GetVector();
                case TokenType.LeftParenthesis:
                    Next();
                    var node= GetExpression();
                    IsExistAndEnter(TokenType.RightParenthesis, ")");
                    return (node);
                case TokenType.LeftAngle:
                    // A '<' inside an expression can only be a misplaced tag, since tags are read
                    // only before statements, edge items and faces.
                    throw new ParseException(now,"式の途中にタグを付けることはできません。");
                default:
                    throw new ParseException(now, "値(実数・座標軸・ベクトルなど)が必要です。");
            }
        }
        public V4Node GetVector()
        {
            var vector =new V4Vector( now);
            Next();
            if (IsExistAndEnterWithoutError(TokenType.RightBrachet))
            {
                return (vector);
            }
            vector.Add(GetExpression());
            while (TypeIs(TokenType.Comma))
            {
                Next();
                vector.Add(GetExpression());
            }
            IsExistAndEnter(TokenType.RightBrachet, "ベクトル定義の閉じ括弧( ] )");
            return (vector);
        }
        public V4Node GetIdentifier()
        {
            // One-token lookahead; the next token exists because this is reached only on a Name,
            // never on the final EOF.
            var nextType = tokens[index + 1].Type;
            if (nextType == TokenType.LeftParenthesis)//次のトークンが左カッコなら関数
            {
                return GetFunction();
            }else if (nextType == TokenType.Equal)
            {
                // Skips the name and '=' and parses the rest as the assigned value.
                return new V4Variant(GetAndNext(2), GetExpression());
            }
            else
            {
                return new V4Reference(GetAndNext());
            }
        }
        public V4Node GetFunction()
        {
            var func = new V4Function(now);
            // Skips the name and '('; an immediate ')' gives a call with no arguments.
            Next(2);
            if (IsExistAndEnterWithoutError(TokenType.RightParenthesis))
            {
                return (func);
            }
            func.Add(GetExpression());
            while (TypeIs(TokenType.Comma))
            {
                Next();
                func.Add(GetExpression());
            }
            IsExistAndEnter(TokenType.RightParenthesis, "関数の閉じカッコ");
            return (func);
        }

        /// <summary>
        /// Reads any number of &lt;...&gt; tags in a row; after the keyword and its value,
        /// remaining tokens up to '&gt;' are skipped, so &lt;name a b&gt; keeps only a.
        /// </summary>
        public Tag[] GetTag()
        {
            var tags = new List<Tag>();
            while (TypeIs(TokenType.LeftAngle))
            {
                Next();
                var str = ContentLow;
                // At EOF the cursor stays put, since stepping past the last token would run off
                // the array.
                if (!TypeIs(TokenType.EOF))
                {
                    Next();
                }
                switch (str)
                {
                    case "normal":
                        tags.Add(new Tag(TagType.Normal));
                        break;
                    case "back":
                        tags.Add(new Tag(TagType.Back));
                        break;
                    case "nondirectional":
                        tags.Add(new Tag(TagType.NonDirectional));
                        break;
                    case "name":
                        // Takes the value token's text with its case kept, unlike the keyword.
                        tags.Add(new NameTag(Content));
                        break;
                    case "color":
                        tags.Add(new ColorTag(GetColor()));
                        break;
                    case "copy":
                        tags.Add(new CopyTag(GetExpression()));
                        break;
                    default:
                        // The error points at the token after the keyword.
                        throw new ParseException(now, "不明なタグ <" + str + "> が使用されています。");
                }
                while (!TypeIs(TokenType.RightAngle, TokenType.EOF))
                {
                    Next();
                }
                IsExistAndEnter(TokenType.RightAngle, "タグの閉じ括弧( > )");
            }
            return tags.ToArray();
        }
        /// <summary>
        /// Joins the lower-cased tokens up to '&gt;' because the lexer splits a value such as
        /// #00ff00 into '#', '00' and 'ff00'; none gives 0, and any other value is read as an HTML
        /// color.
        /// </summary>
        private int GetColor()
        {
            string colorName = "";
            while (!TypeIs(TokenType.RightAngle, TokenType.EOF))
            {
                colorName += ContentLow;
                Next();
            }
            int color=0;
            if (colorName != "none")
            {
                try
                {
                    // OR with 0xff000000 sets the alpha byte to 255 whatever FromHtml returned.
                    color = System.Drawing.ColorTranslator.FromHtml(colorName).ToArgb() | unchecked((int)0xff000000);
                }
                catch
                {
                    // Any failure to read the color is reported at the current token, which is the
                    // closing '>' or EOF.
                    throw new ParseException(now, string.Format("'{0}'は、有効な色名ではありません。", colorName));
                }
            }
            return color;
        }

        /// <summary>
        /// Attaches tags to the node they preceded and returns that node so calls can be nested.
        /// </summary>
        public V4Node AddTag(Tag[] tags, V4Node target)
        {
            foreach (var item in tags)
            {
                target.Add(item);
            }
            return target;
        }

        /// <summary>現在読み込んでいるTokenを返し、カーソルを次に移動する</summary>
        /// <returns>移動する前のnowの値</returns>
        Token GetAndNext()
        {
            // Returns the token it moved off, so a node can be built from it and the cursor
            // advanced in one expression.
            index++;
            now = tokens[index];
            return tokens[index - 1];
        }
        /// <summary>現在読み込んでいるTokenを返し、カーソルを指定数移動する</summary>
        /// <returns>移動する前のnowの値</returns>
        Token GetAndNext(int enter)
        {
            // With enter 2 it returns the token two back, e.g. the name when skipping a name and
            // '='.
            index += enter;
            now = tokens[index];
            return tokens[index - enter];
        }
        /// <summary>カーソルを次に進める</summary>
        void Next()
        {
            index++;
            now = tokens[index];
        }
        /// <summary>カーソルを指定数進める</summary>
        void Next(int enter)
        {
            index += enter;
            now = tokens[index];
        }
        /// <summary>現在読み込んでいるTokenを参照する</summary>
        void IsExistAndEnter(TokenType type, string tokenChar)
        {
            // tokenChar only names the expected token in the error message.
            if (!TypeIs(type))
            {
                throw new ParseException(now, string.Format("'{0}'が必要です。", tokenChar));
            }
            Next();
            return;
        }
        /// <summary>
        /// Consumes the token only if it matches, for optional closers such as the ] of an empty
        /// vector or the ) of an empty call.
        /// </summary>
        bool IsExistAndEnterWithoutError(TokenType type)
        {
            if (!TypeIs(type))
            {
                return false;
            }
            Next();
            return true;
        }

        /// <summary>現在のTokenの文字列</summary>
        string Content { get { return now.Content; } }
        /// <summary>現在のTokenの文字列(小文字のみ)</summary>
        string ContentLow { get { return now.Content.ToLowerInvariant(); } }

        bool TypeIs(TokenType type)
        {
            return now.Type == type;
        }
        bool TypeIs(TokenType type1, TokenType type2)
        {
            return now.Type == type1 || now.Type == type2;
        }
        bool TypeIs(TokenType type1, TokenType type2, TokenType type3)
        {
            return now.Type == type1 || now.Type == type2 || now.Type == type3;
        }
        bool TypeIs(TokenType type1, TokenType type2, TokenType type3, TokenType type4)
        {
            return now.Type == type1 || now.Type == type2 || now.Type == type3 || now.Type == type4;
        }
        /// <summary>
        /// General form for longer lists; the fixed overloads cover up to four types.
        /// </summary>
        bool TypeIs(params TokenType[] types)
        {
            return types.Any(t => t == now.Type);
        }
    }
}
