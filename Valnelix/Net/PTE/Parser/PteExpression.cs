using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Valnelix.Net.PTE.Functions;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
  /// <summary>
  /// Evaluates one expression at the cursor of a script and leaves the cursor behind it.
  /// From low to high precedence: = += -=, ||, &amp;&amp;, == != &lt; &gt; &lt;= &gt;=, + -, * / %,
  /// unary ! -, then .member, [index] and (arguments). Operands: numbers, 'text' or "text",
  /// $variables, true, false, null, function calls, the script objects (file, http, math,
  /// regex, request, system), names the parser's custom word handler knows, and .member of
  /// the "with" context. An expression ends at the end of its line unless inside brackets.
  /// </summary>
  public class PteExpression
  {
    PteParser _parser;
    PteParser.CustomWordHandler _wordHandler;
    PteScript _script;
    IPWValue _context;
    /// <summary>
    /// Counts open (, [ and argument brackets. While it is above 0, a line end does not end the
    /// expression.
    /// </summary>
    int _depth;

    /// <summary>
    /// Stores a value into what the last operand named ($var or $arr[key]); null when the
    /// last thing read can't be assigned to.
    /// </summary>
    Action<IPWValue> _lvalue;

    public PteExpression(PteParser parser, PteParser.CustomWordHandler wordHandler)
    {
      _parser = parser;
      _wordHandler = wordHandler;
    }

    public PteParser Parser
    {
      get { return _parser; }
    }

    public PteScript Script
    {
      get { return _script; }
    }

    /// <summary>
    /// Resets the state left by any previous evaluation.
    /// </summary>
    public IPWValue Evaluate(IPWValue context, PteScript script)
    {
      _context = context;
      _script = script;
      _depth = 0;
      return Assignment();
    }

    #region Arguments

    /// <summary>
    /// Reads "(a, b, ...)" if it follows; no brackets give no arguments.
    /// </summary>
    public List<IPWValue> ParseArgs()
    {
      List<IPWValue> args = new List<IPWValue>();
      if (_script.CurrentChar != '(')
        return args;
      // Inside the brackets line ends count as blanks, so the arguments may span lines.
      _script.SkipChar();
      _depth++;
      SkipBlanks();
      if (_script.CurrentChar == ')')
      {
        _script.SkipChar();
        _depth--;
        return args;
      }
      while (true)
      {
        args.Add(Assignment());
        SkipBlanks();
        if (_script.CurrentChar == ',')
        {
          _script.SkipChar();
          continue;
        }
        // Anything but ',' or ')' after an argument is an error raised by Expect.
        _script.Expect(')');
        break;
      }
      _depth--;
      return args;
    }

    public PWArray ExpectArgs(string name)
    {
      return ExpectArgs(name, new Type[0], 0);
    }

    public PWArray ExpectArgs(string name, params Type[] types)
    {
      return ExpectArgs(name, types, types.Length);
    }

    /// <summary>
    /// Reads the arguments of name: at least required of them, at most one per type. Text
    /// and numbers are converted where the other is expected.
    /// </summary>
    public PWArray ExpectArgs(string name, Type[] types, int required)
    {
      List<IPWValue> args = ParseArgs();
      // e.g. round passes (Float, Float) with required 1: one or two arguments pass, and three
      // fail with "takes 1 to 2 arguments".
      if (args.Count < required || args.Count > types.Length)
      {
        if (required == types.Length)
          throw new PteException(_script, "{0}() takes {1} argument(s), not {2}.", name, required, args.Count);
        throw new PteException(_script, "{0}() takes {1} to {2} arguments, not {3}.", name, required, types.Length, args.Count);
      }
      PWArray ret = new PWArray(args.Count);
      for (int i = 0; i < args.Count; i++)
      {
        // Base is taken so that a variable or element is checked and passed as the value it holds.
        IPWValue arg = args[i].Base;
        Type type = types[i];
        if (type == typeof(PWString) && !(arg is PWString))
          arg = new PWString(arg.ToString());
        else if (type == typeof(PWFloat) && (arg is PWString || arg is PWBool))
          arg = new PWFloat(arg);
        else if (!type.IsInstanceOfType(arg) && type != typeof(IPWValue))
          throw new PteException(_script, "{0}(): argument {1} must be {2}, not {3}.", name, i + 1, type.Name, arg.Info.TypeName);
        ret.Add(arg);
      }
      return ret;
    }

    public IPWValue Expect1Arg(string name)
    {
      return ExpectArgs(name, new Type[] { typeof(PWObject) }, 1)[0];
    }

    public IPWValue Expect1Arg(string name, Type type)
    {
      return ExpectArgs(name, new Type[] { type }, 1)[0];
    }

    #endregion

    #region Reading

    void SkipBlanks()
    {
      // Whitespace and comments may alternate, so the loop repeats until neither comes next.
      do
      {
        while (!_script.AtEnd && char.IsWhiteSpace(_script.CurrentChar))
          _script.SkipChar();
      }
      while (_script.SkipComment());
    }

    /// <summary>
    /// Blanks and a "//" comment before an operator: the line end too when inside brackets.
    /// </summary>
    void SkipOperatorBlanks()
    {
      do
      {
        // At depth 0 the outer loop runs once and newlines are not skipped. A trailing comment is
        // passed, but the expression still ends with its line.
        while (!_script.AtEnd && char.IsWhiteSpace(_script.CurrentChar) && (_depth > 0 || _script.CurrentChar != '\n'))
          _script.SkipChar();
      }
      while (_script.SkipComment() && _depth > 0);
    }

    /// <summary>
    /// Steps over one of ops if it comes next and returns it; null otherwise.
    /// </summary>
    string NextOperator(params string[] ops)
    {
      SkipOperatorBlanks();
      if (_script.EOB)
        return null;
      char c = _script.CurrentChar;
      char n = _script.PeekChar;
      foreach (string op in ops)
      {
        if (op[0] != c || (op.Length == 2 && op[1] != n))
          continue;
        // "=" is not the start of "==", "<" not of "<=", etc.
        if (op.Length == 1 && n == '=' && "=!<>+-".IndexOf(c) >= 0)
          continue;
        _script.SkipChar();
        if (op.Length == 2)
          _script.SkipChar();
        return op;
      }
      return null;
    }

    string ReadWord()
    {
      StringBuilder sb = new StringBuilder();
      // Digits are allowed here; callers check the first character.
      while (char.IsLetterOrDigit(_script.CurrentChar) || _script.CurrentChar == '_')
      {
        sb.Append(_script.CurrentChar);
        _script.SkipChar();
      }
      return sb.ToString();
    }

    #endregion

    #region Operators

    IPWValue Assignment()
    {
      IPWValue left = Or();
      // Taken before the operator is read, because reading further operands overwrites _lvalue.
      Action<IPWValue> target = _lvalue;
      string op = NextOperator("=", "+=", "-=");
      if (op == null)
        return left;
      if (target == null)
        throw new PteException(_script, "Can not assign to '{0}'.", left.ToString());
      // The right side is read by recursion, so $a = $b = 1 assigns from right to left.
      IPWValue right = Assignment();
      if (op != "=")
        right = Apply(left, op.Substring(0, 1), right);
      // A value type is stored as a clone, anything else as a reference.
      IPWValue val = right.IsValueType ? right.Clone() : right.Reference();
      target(val);
      // The result of an assignment can't be assigned to again.
      _lvalue = null;
      return val;
    }

    IPWValue Or()
    {
      IPWValue left = And();
      while (NextOperator("||") != null)
        left = Apply(left, "||", And());
      return left;
    }

    IPWValue And()
    {
      IPWValue left = Compare();
      while (NextOperator("&&") != null)
        left = Apply(left, "&&", Compare());
      return left;
    }

    IPWValue Compare()
    {
      IPWValue left = Additive();
      string op;
      while ((op = NextOperator("==", "!=", "<=", ">=", "<", ">")) != null)
        left = Apply(left, op, Additive());
      return left;
    }

    IPWValue Additive()
    {
      IPWValue left = Term();
      string op;
      while ((op = NextOperator("+", "-")) != null)
        left = Apply(left, op, Term());
      return left;
    }

    IPWValue Term()
    {
      IPWValue left = Unary();
      string op;
      while ((op = NextOperator("*", "/", "%")) != null)
        left = Apply(left, op, Unary());
      return left;
    }

    IPWValue Apply(IPWValue left, string op, IPWValue right)
    {
      // The result of an operator can't be assigned to.
      _lvalue = null;
      object ret = left.Base.Operate(this, op, right.Base);
      if (ret == null)
        throw new PteException(_script, "Operator '{0}' can not be used on {1} and {2}.", op, left.Info.TypeName, right.Info.TypeName);
      return PWObject.Box(ret);
    }

    IPWValue Unary()
    {
      SkipBlanks();
      char c = _script.CurrentChar;
      // "!=" is left for Compare; only a lone "!" negates.
      if (c == '!' && _script.PeekChar != '=')
      {
        _script.SkipChar();
        IPWValue val = Unary().Base;
        _lvalue = null;
        if (!(val is PWBool))
          throw new PteException(_script, "'!' requires a boolean, not {0}.", val.Info.TypeName);
        return new PWBool(!((PWBool)val).Bool);
      }
      // A '-' followed by a digit is left for Number as a negative literal.
      if (c == '-' && !char.IsDigit(_script.PeekChar))
      {
        _script.SkipChar();
        IPWValue val = Unary().Base;
        _lvalue = null;
        if (!(val is PWFloat))
          throw new PteException(_script, "'-' requires a number, not {0}.", val.Info.TypeName);
        return new PWFloat(-((PWFloat)val).Float);
      }
      return Postfix();
    }

    #endregion

    #region Operands

    IPWValue Postfix()
    {
      // Cleared first so that literals and calls can't be assigned to; only $name and [index] set
      // it.
      _lvalue = null;
      IPWValue val = Primary();
      while (true)
      {
        char c = _script.CurrentChar;
        if (c == '.' && (char.IsLetter(_script.PeekChar) || _script.PeekChar == '_'))
        {
          _script.SkipChar();
          // Member names are lowered, so they are case-insensitive.
          val = Member(val.Base, ReadWord().ToLower());
          _lvalue = null;
        }
        else if (c == '[')
        {
          // Index sets _lvalue to its own element, so in $a[1][2] = x the last index is the
          // target.
          val = Index(val.Base);
        }
        else
          return val;
      }
    }

    IPWValue Member(IPWValue obj, string name)
    {
      object ret = obj.Member(this, name);
      // Both null and UnknownMember count as no such member.
      if (ret == null || ret is PWObjectType.UnknownMember)
        throw new PteException(_script, "{0} has no member '{1}'.", obj.Info.TypeName, name);
      // A member without arguments may still be written with "()".
      if (_script.CurrentChar == '(' && _script.PeekChar == ')')
      {
        _script.SkipChar();
        _script.SkipChar();
      }
      return PWObject.Box(ret);
    }

    /// <summary>
    /// $arr[key] (text key), $arr[n] (position) or $arr[] (only to add to with "=").
    /// </summary>
    IPWValue Index(IPWValue obj)
    {
      _script.SkipChar();
      _depth++;
      SkipBlanks();
      PWArray arr = obj as PWArray;
      if (arr == null)
        throw new PteException(_script, "{0} is not an array.", obj.Info.TypeName);
      if (_script.CurrentChar == ']')
      {
        _script.SkipChar();
        _depth--;
        // $arr[] = v appends. When $arr[] is read as a value it is undefined.
        _lvalue = v => arr.Add(v);
        return new PWUndefined();
      }
      IPWValue key = Assignment().Base;
      _script.Expect(']');
      _depth--;
      PWArrayElement el;
      if (key is PWFloat)
      {
        // A fractional position is cut, so $a[1.9] is $a[1].
        int i = ((PWFloat)key).Int;
        el = arr.GetElement(i);
        _lvalue = v => arr[i] = v;
      }
      else
      {
        // Any key that is not a number, Bool included, is used as text.
        string k = key.ToString();
        el = arr.GetElement(k);
        _lvalue = v => arr.Set(k, v);
      }
      if (el != null)
        return new PWElement(el);
      // With EmptyArrayElement a missing element reads as empty text instead of undefined.
      // Assigning to it still works through _lvalue.
      if (_parser.EmptyArrayElement)
        return new PWString("");
      return new PWUndefined();
    }

    IPWValue Primary()
    {
      SkipBlanks();
      if (_script.EOB || _script.AtEnd)
        throw new PteException(_script, "{0}", "Value expected");
      char c = _script.CurrentChar;
      // A '-' only gets here when a digit follows, since Unary takes every other minus sign.
      if (char.IsDigit(c) || (c == '-' && char.IsDigit(_script.PeekChar)))
        return Number();
      if (c == '"' || c == '\'')
        return Text();
      if (c == '(')
      {
        _script.SkipChar();
        _depth++;
        IPWValue val = Assignment();
        _script.Expect(')');
        _depth--;
        _lvalue = null;
        return val;
      }
      if (c == '$')
      {
        _script.SkipChar();
        string name = ReadWord();
        if (name.Length == 0)
          throw new PteException(_script, "{0}", "Variable name expected");
        // Reading happens now through Get. Set runs only if an assignment follows.
        _lvalue = v => _parser.Set(name, v);
        return _parser.Get(name);
      }
      // Without a "with" context, a leading '.' falls through to the error below.
      if (c == '.' && _context != null)
      {
        _script.SkipChar();
        return Member(_context.Base, ReadWord().ToLower());
      }
      if (char.IsLetter(c) || c == '_')
        return Word(ReadWord());
      throw new PteException(_script, "Unexpected '{0}'", c);
    }

    IPWValue Number()
    {
      int start = _script.Pointer;
      StringBuilder sb = new StringBuilder();
      if (_script.CurrentChar == '-')
      {
        sb.Append('-');
        _script.SkipChar();
      }
      // A '.' belongs to the number only when a digit follows, so in "3.x" the dot starts a
      // member. No exponent is read.
      while (char.IsDigit(_script.CurrentChar) || (_script.CurrentChar == '.' && char.IsDigit(_script.PeekChar)))
      {
        sb.Append(_script.CurrentChar);
        _script.SkipChar();
      }
      return new PWFloat(double.Parse(sb.ToString(), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// 'text' or "text"; \n, \t, \r, \\ and an escaped quote are understood.
    /// </summary>
    IPWValue Text()
    {
      char quote = _script.CurrentChar;
      _script.SkipChar();
      StringBuilder sb = new StringBuilder();
      // An escaped quote is appended and stepped over inside the loop, so it doesn't end the text.
      while (_script.CurrentChar != quote)
      {
        if (_script.AtEnd)
          throw new PteException(_script, "{0}", "Missing closing quote");
        char c = _script.CurrentChar;
        if (c == '\\')
        {
          _script.SkipChar();
          c = _script.CurrentChar;
          if (c == 'n') c = '\n';
          else if (c == 't') c = '\t';
          else if (c == 'r') c = '\r';
          // other backslashes stay, e.g. in a regex
          else if (c != '\\' && c != '"' && c != '\'') sb.Append('\\');
        }
        sb.Append(c);
        _script.SkipChar();
      }
      // Steps over the closing quote.
      _script.SkipChar();
      return new PWString(sb.ToString());
    }

    /// <summary>
    /// A name: a constant, a call of a script function or built-in function, a script object
    /// or a word the custom word handler knows.
    /// </summary>
    IPWValue Word(string word)
    {
      // Words are matched in lower case; the error messages show the word as written.
      string name = word.ToLower();
      switch (name)
      {
        case "true":
          return new PWBool(true);
        case "false":
          return new PWBool(false);
        case "null":
          return new PWNull();
      }
      object ret;
      if (_script.CurrentChar == '(')
      {
        // Script functions are looked up first. The second lookup picks by the number of arguments
        // actually parsed.
        if (_parser.CheckFunction(name, -1) != null)
        {
          List<IPWValue> args = ParseArgs();
          PWFunction func = _parser.CheckFunction(name, args.Count);
          if (func == null)
            throw new PteException(_script, "There is no known function '{0}()' with {1} arguments.", word, args.Count);
          return func.Execute(this, _context, args);
        }
        // Otherwise the built-in functions, then the custom word handler, are tried with the
        // cursor still at '('.
        ret = PteFunctions.Call(this, name);
        if (ret == null && _wordHandler != null)
          ret = _wordHandler(this, name);
        if (ret == null)
          throw new PteException(_script, "There is no known function '{0}()'.", word);
        return PWObject.Box(ret);
      }
      // Without brackets, script objects come first, then the word handler.
      ret = PWStatic.Parse(this, name);
      if (ret == null && _wordHandler != null)
        ret = _wordHandler(this, name);
      if (ret == null)
        throw new PteException(_script, "Unknown name '{0}'.", word);
      return PWObject.Box(ret);
    }

    #endregion
  }
}
