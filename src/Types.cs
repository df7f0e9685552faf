/*
 * Command selects what ValtaBex computes, parsed from the first program argument; Operator names
 * punctuation characters by their own char code, so a char casts straight to its member.
 */
namespace Clusters
{
    public enum Command
    {
        /// <summary>
        /// Main never produces None; it starts from Top and exits on unknown words.
        /// </summary>
        None,
        Languages,
        News,
        Categories,
        Threads,
        Top
    }
    public enum Operator
    {
        None = 0,
        Mult = '*',
        Div = '/',
        Mod = '%',
        Add = '+',
        Sub = '-',
        Less = '<',
        Greater = '>',
        Assign = '=',
        Not = '!',
        And = '&',
        Or = '|',
        Xor = '^',
        OpenBrace = '{',
        CloseBrace = '}',
        OpenBracket = '[',
        CloseBracket = ']',
        OpenParens = '(',
        CloseParens = ')',
        INTERR_NULLABLE = '?',
        Dot = '.',
        Comma = ',',
        Colon = ':',
        Semicolon = ';',
        Tilde = '~',
        Sharp = '#',
        Space = ' ',
        String = '\"',
        Char = '\'',
        Slash = '\\',
        NewLine = '\n',
    }

}
