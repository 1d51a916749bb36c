using System;
using System.Text.RegularExpressions;

using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
  /// <summary>
  /// One open control statement (if, foreach, while, or a function call) on the parser's
  /// compound stack. skipType tells the parser to pass over text and statements until the
  /// statement that closes or continues it.
  /// </summary>
  public class PteCompound
  {
    public enum TYPE { NONE = 0, IF, ELSEIF, ELSE, FOREACH, CONTINUE, BREAK, WHILE, FUNCTION, RETURN }

    /// <summary>
    /// "as $name" after the list of a foreach.
    /// </summary>
    static Regex reAs = new Regex(@"^[^\S\n]*as[^\S\n]+\$(\w+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public TYPE type;
    public TYPE skipType;
    internal PteLoop _loop;

    PteScript _script;
    int _pointer;
    // a branch of this if was run
    bool _taken;
    // inside a part that is passed over: no branch of it runs
    bool _dead;

    PteCompound(TYPE t, PteCompound outer)
    {
      type = t;
      // Loop variables of the enclosing loop stay visible inside.
      if (outer != null && t != TYPE.FOREACH)
        _loop = outer._loop;
    }

    public static TYPE PeekType(PteParser parser)
    {
      return parser.CompoundType;
    }

    public static void Pop(PteParser parser)
    {
      PteCompound c = parser._compoundStack.Pop();
      if (c.type == TYPE.FOREACH && c._loop != null)
        parser.SetLoopContext(null);
    }

    /// <summary>
    /// Opens a statement (or, for elseif and else, moves on in the open if), reading its
    /// condition or list from prog.
    /// </summary>
    public static void Save(PteParser parser, PteScript prog, TYPE type)
    {
      PteCompound top = parser.CurrentCompound;
      bool skipping = parser.SkipType > 0;
      PteCompound c = new PteCompound(type, top);
      switch (type)
      {
        case TYPE.IF:
          if (skipping)
            c._dead = true;
          else
            c._taken = parser.EvaluateBool(prog, "IF");
          c.skipType = c._taken ? TYPE.NONE : TYPE.IF;
          break;

        case TYPE.ELSEIF:
        case TYPE.ELSE:
          if (top == null || top.type != TYPE.IF)
            throw new PteException(prog, "{0} without IF", type);
          if (top._dead)
            return;
          if (top._taken)
          {
            top.skipType = TYPE.IF;
            return;
          }
          top._taken = type == TYPE.ELSE || parser.EvaluateBool(prog, "ELSEIF");
          top.skipType = top._taken ? TYPE.NONE : TYPE.IF;
          return;

        case TYPE.FOREACH:
          if (skipping)
          {
            c._dead = true;
            c.skipType = TYPE.FOREACH;
            break;
          }
          {
            PWArray list = parser.EvaluateArray(prog, "FOREACH");
            Match m = prog.NextMatch(reAs);
            PteLoop loop = new PteLoop(list, m.Success ? m.Groups[1].Value : null);
            c._script = prog;
            c._pointer = prog.Pointer;
            IPWValue first = loop.Next;
            if (loop.EOF)
            {
              c.skipType = TYPE.FOREACH;
              break;
            }
            c._loop = loop;
            parser._compoundStack.Push(c);
            parser.SetLoopContext(loop);
          }
          return;

        case TYPE.WHILE:
          if (skipping)
          {
            c._dead = true;
            c.skipType = TYPE.WHILE;
            break;
          }
          c._script = prog;
          c._pointer = prog.Pointer;
          c.skipType = parser.EvaluateBool(prog, "WHILE") ? TYPE.NONE : TYPE.WHILE;
          break;

        case TYPE.FUNCTION:
          break;

        default:
          throw new PteException("Can not open a {0} statement", type);
      }
      parser._compoundStack.Push(c);
    }

    /// <summary>
    /// Closes or continues the open statement: /if, /foreach and /while (which go back to the
    /// start while the loop runs on), continue and break, and the return from a function.
    /// </summary>
    public static void Restore(PteParser parser, TYPE type)
    {
      PteCompound top = parser.CurrentCompound;
      switch (type)
      {
        case TYPE.CONTINUE:
        case TYPE.BREAK:
          if (parser.SkipType > 0)
            return;
          // Pass over the rest of the loop body: every statement inside the loop is done.
          foreach (PteCompound c in parser._compoundStack)
          {
            if (c.type == TYPE.FUNCTION)
              break;
            c.skipType = type;
            if (c.type == TYPE.FOREACH || c.type == TYPE.WHILE)
              return;
            c._dead = true;
          }
          throw new PteException("{0} outside of FOREACH or WHILE", type);

        case TYPE.IF:
          if (top == null || top.type != TYPE.IF)
            throw new PteException("/IF without IF");
          Pop(parser);
          return;

        case TYPE.FOREACH:
          if (top == null || top.type != TYPE.FOREACH)
            throw new PteException("/FOREACH without FOREACH");
          if (!top._dead && top.skipType != TYPE.BREAK && top._loop != null)
          {
            IPWValue next = top._loop.Next;
            if (!top._loop.EOF)
            {
              top.skipType = TYPE.NONE;
              parser.SetLoopContext(top._loop);
              top._script.Goto(top._pointer);
              return;
            }
          }
          Pop(parser);
          return;

        case TYPE.WHILE:
          if (top == null || top.type != TYPE.WHILE)
            throw new PteException("/WHILE without WHILE");
          if (!top._dead && top.skipType != TYPE.BREAK && top.skipType != TYPE.WHILE)
          {
            // Test the condition again; when false the body is passed over once more up
            // to this /while, which then closes the loop.
            top._script.Goto(top._pointer);
            top.skipType = parser.EvaluateBool(top._script, "WHILE") ? TYPE.NONE : TYPE.WHILE;
            return;
          }
          Pop(parser);
          return;

        case TYPE.RETURN:
          if (top != null && top.type == TYPE.FUNCTION)
            Pop(parser);
          return;
      }
      throw new PteException("Can not close a {0} statement", type);
    }
  }
}
