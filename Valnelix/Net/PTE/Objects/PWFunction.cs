/*
 * Holds a script-defined function, meaning its name, parameter names and body text, and runs that
 * body in the parser with the arguments bound as local variables. The constructor files the
 * function into a shared table under a key that includes the argument count, so one name can carry
 * several overloads. Each run pushes a trace entry, a compound-stack marker and a fresh variable
 * scope, parses the body, then unwinds them in reverse order. A counter on the parser caps nesting
 * at 100 calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Valnelix.Util;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
  public class PWFunction : PWObject
  {
    string _name;
    List<string> _argumentnames;
    Type[] _types;
    string _body;
    bool _fastCall;
    int _counter;

    public static new void Init()
    {
    }

    public override bool IsValueType { get { return false; } }

    public string BaseName
    {
      get;
      protected set;
    }

    public bool IsObjectMethod
    {
      get;
      set;
    }

    #region Constructors
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PWFunction), "Function");

    public PWFunction(Dictionary<string, PWFunction> list, string name, List<string> argnames, string body)
    {
      BaseName = name;
      this._value = string.Format("FUNCTION: {0}", name);

      if (argnames != null) 
      {
        // Overloads are keyed by arity: "sum" with two arguments becomes "sum_2". A second
        // two-argument "sum" throws, but a three-argument one does not.
        _name = string.Format("{0}_{1}", name, argnames.Count);
        if (list.ContainsKey(_name))
          throw new PteException("FUNCTION {0}: Duplicate definition for this number of arguments.", name);

        _argumentnames = new List<string>(argnames);
        _types = new Type[argnames.Count];
        for (int i = 0; i < _types.Length; i++)
          _types[i] = typeof(PWObject);
      } else 
      {
        // Without an argument list the bare name is the key, and there is no duplicate check, so
        // an earlier entry under that key is replaced.
        _name = name;
      }

      body = body.Trim();
      // Strips template delimiters, so "<% return a; %>" is stored as "return a;".
      if (body.StartsWith("<%"))
        body = body.Substring(2).TrimStart();
      if (body.EndsWith("%>"))
        body = body.Substring(0, body.Length - 2).TrimEnd();

      this._body = body;
      _fastCall = true;
      _counter = 0;
      this.Info.IsAssignable = false;
      
      list[_name] = this;
    }

    public IList<string> ArgumentNames
    {
      get { return _argumentnames; }
    }

    public override string ToString()
    {
      return _value.ToString();
    }
    #endregion

    #region Call a PteFunction object

    //--------------------------------------

    public override object Member(PteExpression expr, string name)
    {
      object obj = base.Member(expr, name);
      if (obj != null)
        return obj;

      switch (name)
      {
        case "arguments":
          return new PWArray(_argumentnames);
        case "body":
          return _body;
        case "callcounter":
          return _counter;
      }

      return base.Member(expr, name);
    }

    //--------------------------------------

    internal IPWValue Execute(PteExpression expr, IPWValue context, IList<IPWValue> args)
    {
      PteParser parser = expr.Parser;

      // The depth is counted on the parser, so it spans every function it runs; the 101st nested
      // call throws instead of running.
      if (++parser._functiondepth > 100)
        throw new PteException(expr.Script, "Function '{0}': Too many nested function calls (recursive loop?).", _name);

      try
      {
        expr.Parser.PushTrace(new object[] { this, args });

        PWArray emtpyStruct = new PWArray(1);
        emtpyStruct.Add(new PWValue());

        PteCompound.Save(expr.Parser, expr.Script, PteCompound.TYPE.FUNCTION);

        expr.Parser.PushVariableStack();
        // Arguments are bound by position to the parameter names, so there must be no more
        // arguments than names. Value types are bound through Value, and others through Reference,
        // so the body shares those objects with the caller.
        for (int i = 0; i < args.Count; i++)
        {
          if (args[i].IsValueType)
          {
            expr.Parser.Set(_argumentnames[i], args[i].Value);
          }
          else
          {
            expr.Parser.Set(_argumentnames[i], args[i].Reference());
          }
        }
        // The caller's context is visible to the body as "this".
        expr.Parser.Set("this", context);
        IPWValue ret = _fastCall ? expr.Parser.ParseFast(_body) : expr.Parser.Parse(_body);

        // Clean up compound stack
        while (PteCompound.PeekType(expr.Parser) != PteCompound.TYPE.FUNCTION)
          PteCompound.Pop(expr.Parser);

        // The loop above pops whatever the body left open above the FUNCTION marker saved before
        // the call, so Restore starts from that marker.
        PteCompound.Restore(expr.Parser, PteCompound.TYPE.RETURN);
        expr.Parser.PopVariableStack();

        expr.Parser.PopTrace();

        // A body that yields nothing gives PWUndefined, never null.
        return ret == null ? new PWUndefined() : ret;
      }
      catch (PteException ex)
      {
        throw ex;
      }
      catch (PteExit ex)
      {
        throw ex;
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
      finally
      {
        // Runs on success and on any exception raised inside the try, keeping the parser's depth
        // count in step.
        expr.Parser._functiondepth--;
      }
    }


    //--------------------------------------

    internal IPWValue Execute(PteParser parser, IList<IPWValue> args)
    {
      // Follows the same sequence as the overload above, for calls made without an expression: no
      // script is saved with the marker and no "this" is bound.
      if (++parser._functiondepth > 100)
        throw new PteException("Function '{0}': Too many nested function calls (recursive loop?).", _name);

      try
      {
        parser.PushTrace(new object[] { this, args });

        PWArray emtpyStruct = new PWArray(1);
        emtpyStruct.Add(new PWValue());

        PteCompound.Save(parser, null, PteCompound.TYPE.FUNCTION);

        parser.PushVariableStack();
        for (int i = 0; i < args.Count; i++)
        {
          if (args[i].IsValueType)
          {
            parser.Set(_argumentnames[i], args[i].Value);
          }
          else
          {
            parser.Set(_argumentnames[i], args[i].Reference());
          }
        }
        IPWValue ret = _fastCall ? parser.ParseFast(_body) : parser.Parse(_body);

        // Clean up compound stack
        while (PteCompound.PeekType(parser) != PteCompound.TYPE.FUNCTION)
          PteCompound.Pop(parser);

        PteCompound.Restore(parser, PteCompound.TYPE.RETURN);
        parser.PopVariableStack();

        parser.PopTrace();

        return ret == null ? new PWUndefined() : ret;
      }
      catch (System.Exception ex)
      {
        throw ex;
      }
      finally
      {
        parser._functiondepth--;
      }
    }
    #endregion
  }
}
