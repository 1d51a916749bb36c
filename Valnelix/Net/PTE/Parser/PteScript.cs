using System;
using System.Text.RegularExpressions;

using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
  /// <summary>
  /// The cursor over a template or script text. The end of a code block ("%&gt;") shows as
  /// EOB; reading a statement past the end of the text throws PteEOB.
  /// </summary>
  public class PteScript
  {
    /// <summary>
    /// A whole name: a letter or '_', then letters, digits or '_'.
    /// </summary>
    public static Regex reWord = new Regex(@"^[A-Za-z_]\w*$", RegexOptions.Compiled);
    static Regex reNextWord = new Regex(@"^[^\S\n]*([A-Za-z_]\w*)", RegexOptions.Compiled);

    string _src;
    int _ptr;
    int _startline;
    bool _eob;

    /// <summary>
    /// Where the statement being run starts.
    /// </summary>
    public int prepointer;

    public PteScript(int startline, string src)
    {
      _startline = startline;
      _src = src ?? "";
    }

    public IPWValue ResultValue { get; set; }

    public int Pointer
    {
      get { return _ptr; }
    }

    public char CurrentChar
    {
      get { return _ptr < _src.Length ? _src[_ptr] : '\0'; }
    }

    public char PeekChar
    {
      get { return _ptr + 1 < _src.Length ? _src[_ptr + 1] : '\0'; }
    }

    public bool AtEnd
    {
      get { return _ptr >= _src.Length; }
    }

    /// <summary>
    /// At "%>" (after blanks), or set by a statement that ends the block (return, end of text).
    /// </summary>
    public bool EOB
    {
      get { return _eob || AtCloseTag() >= 0; }
      set { _eob = value; }
    }

    /// <summary>
    /// True at a line end, the end of the text or the block; setting it skips the rest of
    /// the statement: up to a ';' outside quotes, the line end or "%>".
    /// </summary>
    public bool EOLN
    {
      get
      {
        char c = CurrentChar;
        return _eob || c == '\n' || c == '\r' || c == '\0' || AtCloseTag() == _ptr;
      }
      set
      {
        if (!value)
          return;
        if (AtEnd)
          throw new PteEOB();
        char quote = '\0';
        while (!AtEnd && CurrentChar != '\n' && (quote != '\0' || (CurrentChar != ';' && AtCloseTag() != _ptr)))
        {
          char c = CurrentChar;
          if (quote != '\0' && c == '\\')
            _ptr++;
          else if (c == quote)
            quote = '\0';
          else if (quote == '\0' && (c == '"' || c == '\''))
            quote = c;
          _ptr++;
        }
      }
    }

    /// <summary>
    /// Steps over a "//" comment up to the line end (or "%>"); false when none is here.
    /// </summary>
    public bool SkipComment()
    {
      if (CurrentChar != '/' || PeekChar != '/')
        return false;
      while (!AtEnd && CurrentChar != '\n' && AtCloseTag() != _ptr)
        _ptr++;
      return true;
    }

    /// <summary>
    /// Position of the "%>" that follows after blanks, or -1.
    /// </summary>
    int AtCloseTag()
    {
      int p = _ptr;
      while (p < _src.Length && char.IsWhiteSpace(_src[p]))
        p++;
      return p + 1 < _src.Length && _src[p] == '%' && _src[p + 1] == '>' ? p : -1;
    }

    /// <summary>
    /// The next name, lower case, if one follows on this line; "" otherwise.
    /// </summary>
    public string NextWord
    {
      get
      {
        Match m = reNextWord.Match(_src.Substring(_ptr));
        if (!m.Success)
          return "";
        _ptr += m.Length;
        return m.Groups[1].Value.ToLower();
      }
    }

    public void SkipChar()
    {
      if (_ptr < _src.Length)
        _ptr++;
    }

    /// <summary>
    /// Between blocks: clears EOB and steps over a "%>" that follows.
    /// </summary>
    public void Trim()
    {
      _eob = false;
      int p = AtCloseTag();
      if (p >= 0)
        _ptr = p + 2;
    }

    /// <summary>
    /// Skips blanks and "//" comments (not a line end when stopAtEoln); at the end of the text
    /// the statement block ends (PteEOB).
    /// </summary>
    public void Trim(bool stopAtEoln)
    {
      do
      {
        while (!AtEnd && char.IsWhiteSpace(CurrentChar) && !(stopAtEoln && CurrentChar == '\n'))
          _ptr++;
      }
      while (SkipComment());
      if (AtEnd)
        throw new PteEOB();
    }

    public Match NextMatch(Regex re)
    {
      string chunk;
      return NextMatch(re, out chunk);
    }

    /// <summary>
    /// Finds re from the cursor on and moves past it; chunk is the text before the match (all
    /// the rest when there is none, and then the cursor stays).
    /// </summary>
    public Match NextMatch(Regex re, out string chunk)
    {
      string rest = _src.Substring(_ptr);
      Match m = re.Match(rest);
      if (!m.Success)
      {
        chunk = rest;
        return m;
      }
      chunk = rest.Substring(0, m.Index);
      _ptr += m.Index + m.Length;
      return m;
    }

    public void Goto(int pointer)
    {
      _ptr = pointer;
      _eob = false;
    }

    public void Expect(char c)
    {
      while (!AtEnd && char.IsWhiteSpace(CurrentChar))
        _ptr++;
      if (CurrentChar != c)
        throw new PteException(this, "'{0}' expected", c);
      _ptr++;
    }

    /// <summary>
    /// Steps over c if it follows on this line.
    /// </summary>
    public bool ExpectOptional(char c)
    {
      int p = _ptr;
      while (p < _src.Length && (_src[p] == ' ' || _src[p] == '\t'))
        p++;
      if (p < _src.Length && _src[p] == c)
      {
        _ptr = p + 1;
        return true;
      }
      return false;
    }

    public void ExpectWord(string word)
    {
      int p = _ptr;
      if (NextWord != word.ToLower())
      {
        _ptr = p;
        throw new PteException(this, "'{0}' expected", word);
      }
    }

    public int GetLineNumber()
    {
      int line = _startline + 1;
      for (int i = 0; i < _ptr && i < _src.Length; i++)
      {
        if (_src[i] == '\n')
          line++;
      }
      return line;
    }

    /// <summary>
    /// [0] the line number and the text of the line, [1] a marker under the cursor.
    /// </summary>
    public string[] Dump()
    {
      int p = Math.Min(_ptr, _src.Length);
      int start = p > 0 ? _src.LastIndexOf('\n', p - 1) + 1 : 0;
      int end = _src.IndexOf('\n', p);
      string line = _src.Substring(start, (end < 0 ? _src.Length : end) - start).TrimEnd('\r');
      string head = string.Format("Line {0}: ", GetLineNumber());
      return new string[] { head + line, new string(' ', head.Length + p - start) + "^" };
    }

    public override string ToString()
    {
      return Dump()[0];
    }
  }
}
