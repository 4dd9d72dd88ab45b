/*
 * Turns free-text search input into pairs of search field name and value. Tokenized splits the
 * text into words, spaces and the '@', '#' and ':' markers. BuildSearchNameCollection walks those
 * tokens: marker and keyword tokens change the current context, and every other token goes to
 * SetNameValue. SetNameValue appends the token to the field that the context maps to through
 * SKeywordMapping, and text before any marker goes to the name field. For example, "title:foo bar"
 * yields name = "foo bar".
 */
using System;
using System.Text;
using System.Collections.Specialized;
using weldaVo.iwFilePicker.DataService;
using weldaVo.Common.Properties;
using System.Collections.Generic;

namespace weldaVo.iwFilePicker.Common
{
    public static class CFilePickerSearchParser
    {
        /// <summary>
        /// Maps each marker or keyword to the field key written into the result: title to name,
        /// subject to subject, '@' to owner, '#' to document_number and keyword to anywhere.
        /// </summary>
        static readonly StringDictionary SKeywordMapping;
        static CFilePickerSearchParser()
        {
            SKeywordMapping = new StringDictionary();
            SKeywordMapping.Add(FilePickerConstants.Title, FilePickerConstants.Name);
            SKeywordMapping.Add(FilePickerConstants.Subject, FilePickerConstants.Subject);
            SKeywordMapping.Add("@", FilePickerConstants.Owner);
            SKeywordMapping.Add("#", FilePickerConstants.DocumentNumber);
            SKeywordMapping.Add(FilePickerConstants.KeyWord, FilePickerConstants.Anywhere);
        }

        /// <summary>
        /// The field being filled. It stays in force until another marker or keyword token replaces
        /// it.
        /// </summary>
        enum ParserContext
        { None, Number, UserId, Title, Subject, Keyword };

        public static NameValueCollection Parse(string input)
        {
            return BuildSearchNameCollection(Tokenized(input));
        }

        private static NameValueCollection BuildSearchNameCollection(string[] tokens)
        {
            NameValueCollection nameValues = new NameValueCollection();
            ParserContext context = ParserContext.None;
            foreach (string token in tokens)
            {
                // Matching is exact and case-sensitive, so "Title" is kept as text. No colon is
                // needed, so a lone word "title" also switches the context. These case labels
                // compile only while Title, Subject and KeyWord stay const.
                switch (token)
                {
                    case "@":
                        context = ParserContext.UserId;
                        break;
                    case "#":
                        context = ParserContext.Number;
                        break;
                    case FilePickerConstants.Title:
                        context = ParserContext.Title;
                        break;
                    case FilePickerConstants.Subject:
                        context = ParserContext.Subject;
                        break;
                    case FilePickerConstants.KeyWord:
                        context = ParserContext.Keyword;
                        break;
                    default:
                        // Space tokens reach here as well, which keeps multi-word values joined:
                        // "foo", " ", "bar" builds "foo bar".
                        SetNameValue(nameValues, token, context);
                        break;
                }
            }

            //Removing whitespaces at the beginning and end of search keywords
            foreach (var key in nameValues.AllKeys)
            {
                // For example, "title: foo " collects " foo " and is trimmed to "foo".
                nameValues[key] = nameValues[key].Trim();
            }

            return nameValues;
        }

        private static string[] Tokenized(string input)
        {
            List<string> tokens = new List<string>();
            StringBuilder token = new StringBuilder();
            foreach (char item in input)
            {
                switch (item)
                {
                    case '#':
                    case '@':
                        tokens.Add(string.Format("{0}", item));
                        token.Clear();
                        break;
                    case ':':
                        tokens.Add(token.ToString());
                        tokens.Add(string.Format("{0}", item));
                        token.Clear();
                        break;
                    case ' ':
                        if (token.Length > 0)
                            tokens.Add(token.ToString());
                        tokens.Add(string.Format("{0}", item));
                        token.Clear();
                        break;
                    default:
                        token.Append(item);
                        break;
                }
            }
            if (!string.IsNullOrEmpty(token.ToString()))
                tokens.Add(token.ToString());

            return tokens.ToArray();
        }

        /// <summary>
        /// A missing key reads as null, and null + token is the token itself, so the first append
        /// creates the entry. Only the title, subject and keyword contexts drop ':', so after '#'
        /// or '@' a colon is kept as text.
        /// </summary>
        private static void SetNameValue(NameValueCollection nameValues, string token, ParserContext context)
        {
            switch (context)
            {
                case ParserContext.None:
                    // Unmarked text shares the key used by title:, so "foo title:bar" gives name =
                    // "foo bar".
                    nameValues[SKeywordMapping[FilePickerConstants.Title]] += token;
                    break;
                case ParserContext.Number:
                    nameValues[SKeywordMapping["#"]] += token;
                    break;
                case ParserContext.UserId:
                    nameValues[SKeywordMapping["@"]] += token;
                    break;
                case ParserContext.Title:
                    if (token != ":")
                        nameValues[SKeywordMapping[FilePickerConstants.Title]] += token;
                    break;
                case ParserContext.Subject:
                    if (token != ":")
                        nameValues[SKeywordMapping[FilePickerConstants.Subject]] += token;
                    break;
                case ParserContext.Keyword:
                    if (token != ":")
                        nameValues[SKeywordMapping[FilePickerConstants.KeyWord]] += token;
                    break;
            }
        }
    }
}
