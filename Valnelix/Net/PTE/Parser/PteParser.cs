/*
 * Runs a template language in which literal text is copied to the output and code sits between
 * `<%` and `%>` tags. Parse scans the source with reScript and writes the text before each tag. A
 * plain tag goes to ParseStatement, `=` writes one formatted value, and block or function tags
 * store named text or define functions. ParseStatement reads one statement at a time: control
 * words go to PteCompound, whose stack drives SkipType to suppress output in false branches, and
 * other words go to ParseKeyword or to expression evaluation. Variables, functions, the `with`
 * context stack and loop variables live on the instance and are shared by nested Parse calls from
 * include and write.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Valnelix.Net.PTE.Objects;

using Valnelix.Net.Imaging;
namespace Valnelix.Net.PTE.Parser
{
    public class PteParser : Parser
	{
		/// <summary>
		/// Static map shared by every parser instance; xGetSessionVars indexes it by session id.
		/// </summary>
		private static Dictionary<string, PWArray> _sessionVars = new Dictionary<string, PWArray>();

		/// <summary>
		/// Given, with the event below, to every PteExpression that Evaluate creates.
		/// </summary>
		public delegate object CustomWordHandler(PteExpression expr,string name);

		/// <summary>
		/// Matches an opening `&lt;%` and an optional tag keyword. Group 1 is block, /block,
		/// function, /function, `=` or empty for a plain code tag. NextMatch hands back the text
		/// before the match as the chunk.
		/// </summary>
		private static Regex reScript = new Regex(@"<%\s*(block|/block|function|/function|=)?\s*",
											RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// After `&lt;% block`, group 1 is the name expression up to `%&gt;` and group 2 is the
		/// body. The lazy body stops at the first `&lt;% /block %&gt;`.
		/// </summary>
		private static Regex reBlock = new Regex(@"\s*(.*?)\s*%>\s*(.*?)\s*<%\s*/block\s*%>\s*",
											RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Group 1 is the function name, group 2 the text inside the parentheses and group 3 the
		/// body up to the first `&lt;% /function %&gt;`.
		/// </summary>
		private static Regex reFunction = new Regex(@"\s*(.*?)\((.*?)\)\s*%>\s*(.*?)\s*<%\s*/function\s*%>\s*",
											RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Multiline form without tags: `function name(args)` starts a line, the body begins on a
		/// following line, and `/function` stands alone on its last line. ParseFunctions uses it,
		/// and Parse falls back to it.
		/// </summary>
		private static Regex reFastFunction = new Regex(@"^\s*function\s+(.*?)\((.*?)\)\s*^(.*?)^\s*/function\s*$",
					RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Multiline);
		/// <summary>
		/// Group 1 is a word, optionally led by `/`, or `%&gt;`. Only spaces and tabs after it are
		/// eaten (`[^\S\n]`), so a following newline still marks the end of the statement line.
		/// </summary>
		private static Regex reKeyword = new Regex(@"^(?:<%)?\s*(\/?\w+|%>)[^\S\n]*",
											RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

		internal class Block
		{
			private int _startindex;
			private PWString _block;

			internal Block(int index,string blk)
			{
				_startindex = index;
				_block = new PWString(blk);
			}
		}

		/// <summary>
		/// Lookups use either the lowercased bare name (argument count below zero) or "name_count".
		/// This dictionary is passed to every PWFunction constructor.
		/// </summary>
		internal Dictionary<string,PWFunction> _functions = new Dictionary<string,PWFunction>();
		internal Dictionary<Type,Dictionary<string,PWFunction>> _custommethods = new Dictionary<Type,Dictionary<string,PWFunction>>();
		/// <summary>
		/// Open if/elseif/else, foreach and while constructs; the top entry supplies SkipType and
		/// CompoundType.
		/// </summary>
		internal Stack<PteCompound> _compoundStack = new Stack<PteCompound>();
		private PWArray _variables = new PWArray(20);
		/// <summary>
		/// Used as a stack so RestoreStack can cut it back to a saved count with RemoveRange. The
		/// top entry is the context that expressions are evaluated against.
		/// </summary>
		private PWArray _contextStack = new PWArray();
		private Stack<int> _stackPointer = new Stack<int>();
		private Stack<PWArray> _stackVariables = new Stack<PWArray>();
		/// <summary>
		/// Holds either a message string or an object[] of {PWFunction, argument list}; GetTrace
		/// reads both forms.
		/// </summary>
		private Stack<object> _stackTraceback = new Stack<object>();
		private PWArray _blocks = new PWArray();
		private PWArray _formats = new PWArray();

		internal PWRequest _request;
		internal int _functiondepth;
		internal PWArray _ptesessionvars;

		/// <summary>
		/// Loop whose variables shadow _variables in Get, Set and Unset.
		/// </summary>
		private PteLoop _currentLoop;

		/// <summary>
		/// The constructor calls this, so every new parser re-runs each value type's static Init.
		/// </summary>
		public static void Init()
		{
			PWArray.Init();
			PWBool.Init();
			PWCustom.Init();
			PWDateTime.Init();
			PWElement.Init();
			PWFile.Init();
			PWFloat.Init();
			PWFunction.Init();
			PWHttp.Init();
			PWMath.Init();
			PWNull.Init();
			PWUndefined.Init();
			PWObject.Init();
			PWRegEx.Init();
			PWStatic.Init();
			PWString.Init();
			PWSystem.Init();
		}

		public override string ToString()
		{
			if(CurrentContext != null)
			{
				return GetType().Name + ": " + CurrentContext.ToString();
			}
			return base.ToString();
		}

		/// <summary>
		/// A Stack enumerates from the most recently pushed entry, so the trace lists the innermost
		/// call first. For a function entry, each declared argument name is paired with the value
		/// at the same index in the argument list.
		/// </summary>
		public override string GetTrace()
		{
			StringBuilder buf = new StringBuilder();
			foreach(object o in _stackTraceback)
			{
				if(o is string)
				{
					buf.AppendLine(o.ToString());
				}
				else if(o is object[])
				{
					object[] objarr = (object[])o;
					if(objarr[0] is PWFunction)
					{
						PWFunction f = (PWFunction)objarr[0];
						buf.AppendFormat("Function: {0}()\n",f.BaseName);
						IList<IPWValue> argvar = (IList<IPWValue>)objarr[1];
						for(int j = 0;j < f.ArgumentNames.Count;j++)
						{
							buf.AppendFormat("          ${0}={1}\n",f.ArgumentNames[j],argvar[j].ToString());
						}
					}
				}
			}
			return buf.ToString();
        }

		public event CustomWordHandler ParseCustomWord;

		public PteParser(HttpListenerContext ctx,string sessionid,string root,string scriptpath,CustomWordHandler wordHandler)
			: base(ctx,sessionid,root,scriptpath)
		{
			Init();
			_request = new PWRequest(ctx);
			ParseCustomWord = wordHandler;
			// The shared session map is locked while it is wrapped, because other instances read
			// and write it too.
			lock(_sessionvars)
			{
				_ptesessionvars = new PWArray((IDictionary)_sessionvars);
			}
		}

		public PteCompound CurrentCompound
		{
			get
			{
				if (_compoundStack.Count > 0)
					return _compoundStack.Peek();
				return null;
			}
		}

		/// <summary>
		/// PteCompound.TYPE.NONE when no construct is open. Parse and ParseStatement treat a value
		/// above zero as "suppress output".
		/// </summary>
		public PteCompound.TYPE SkipType
		{
			get
			{
				if (_compoundStack.Count > 0)
					return _compoundStack.Peek().skipType;
				return PteCompound.TYPE.NONE;
			}
		}

		public PteCompound.TYPE CompoundType
		{
			get
			{
				if(_compoundStack.Count > 0)
					return _compoundStack.Peek().type;
				return PteCompound.TYPE.NONE;
			}
		}

		public PWArray SessionVars
		{
			get { return _ptesessionvars; }
		}

		public override void SetCompatibilityFlag(string flag,bool on)
		{
			// The flag name is matched without regard to case; unknown flags are ignored.
			switch(flag.ToLower())
			{
				case "emptyelement":
					EmptyArrayElement = on;
					break;
			}
		}
		public bool EmptyArrayElement { get; internal set; }

		/// <summary>
		/// Resets per-run state with the timeout timer stopped, then restarts the timer so the next
		/// run gets a fresh time budget.
		/// </summary>
		public void Clear()
		{
			_timeout.Stop();
			_output = new StringBuilder(1000);
			_variables.Clear();
			_blocks.Clear();
			_functions.Clear();
			_functiondepth = 0;
			_contextStack.Clear();
			_stackPointer.Clear();
			_formats.Clear();
			PWObjectType.Clear();
			TimedOut = false;
			_timeout.Start();
		}

		public static PWArray xGetSessionVars(string sessionid)
		{
			// The Dictionary indexer throws KeyNotFoundException for an unknown id.
			return(_sessionVars[sessionid]);
		}
		/// <summary>
		/// Returns true when Parse gives a non-null value; Parse gives null on timeout or when a
		/// construct is left unclosed. A script `exit` ends in PteExit, which is caught here and
		/// gives false; other exceptions propagate.
		/// </summary>
		public override bool RunScript(string script)
		{
			PteException.TraceBack.Clear();
			try
			{
				string src = File.ReadAllText(script);
				IPWValue r = Parse(src);
				return(r != null);
			}
			catch(PteExit) { }
			return false;
		}

		public override void Exit()
		{
			base.Exit();
			// Session values are written back to the shared map under the lock, replacing its
			// whole content.
			IEnumerable<IPWValue> keys = _ptesessionvars.Keys;  // need to eveluate this before we clear the session arrays
			lock(_sessionvars)
			{
				_sessionvars.Clear();
				// convert the new _ptesessionvars into a dictionary we know about
				_ptesessionvars.ConvertToDictionary(_sessionvars);
			}
		}

		/// <summary>
		/// Pairs with RestoreStack. For example, a saved count of 3 followed by two pushes leaves 5
		/// entries, and RestoreStack removes the top two.
		/// </summary>
		public void SaveStack() { _stackPointer.Push(_contextStack.Count); }
		public void RestoreStack()
		{
			int ptr = _stackPointer.Pop();
			_contextStack.RemoveRange(ptr,_contextStack.Count - ptr);
		}
		public int Push(IPWValue obj)
		{
			_contextStack.Add(obj);
			return _contextStack.Count;
		}
		public IPWValue Pop(int ptr)
		{
			// Push returns the count after adding, so Pop(Push(x)) drops anything pushed above x
			// and then returns x.
			_contextStack.RemoveRange(ptr,_contextStack.Count - ptr);
			return Pop();
		}
		public IPWValue Pop()
		{
			if(_contextStack.Count == 0) return null;
			int i = (_contextStack.Count - 1);
			IPWValue obj = _contextStack[i];
			_contextStack.RemoveAt(i);
			return obj;
		}
		public IPWValue Peek(Type type)
		{
			// Searches from the top and matches the exact runtime type only, not subclasses.
			for(int i = _contextStack.Count-1;i >= 0;i--)
			{
				if(_contextStack[i].GetType() == type)
				{
					return _contextStack[i];
				}
			}
			return null;
		}

		public IPWValue CurrentContext
		{
			get
			{
				if(_contextStack.Count <= 0) return null;
				return _contextStack[_contextStack.Count - 1];
			}
		}

		public void Set(string name,object obj)
		{
			// A name the current loop already holds is updated in the loop, not in the variable
			// scope.
			if(_currentLoop != null && _currentLoop.Get(name) != null)
			{
				if(obj == null) _currentLoop.Unset(name);
				else _currentLoop.Set(name,obj);
				return;
			}
			// Assigning null unsets the variable.
			if(obj == null)
			{
				Unset(name);
				return;
			}
			IPWValue wobj = PWObject.Box(obj);
			// A value that already carries a name keeps it. Format uses that name for "Type.Name"
			// format lookups.
			if(wobj.Info.Name == null)
			{
				wobj.Info.Name = name;
			}
			_variables[name] = wobj;
		}

		public void Unset(string name)
		{
			if(_currentLoop != null && _currentLoop.Get(name) != null)
			{
				_currentLoop.Unset(name);
				return;
			}
			_variables.Remove(name);
		}

		/// <summary>
		/// Lookup order is loop variables, then the current scope. An unknown name gives a named
		/// PWUndefined instead of null, and the result is marked assignable so an expression can
		/// assign into it.
		/// </summary>
		public IPWValue Get(string name)
		{
			IPWValue val = _currentLoop != null ? _currentLoop.Get(name) : null;
			if(val == null)
			{
				val = _variables[name];
			}
			if(val == null)
			{
				val = new PWUndefined();
				val.Info.Name = name;
			}
			val.Info.IsAssignable = true;
			return val;
		}

		public PWString GetBlock(string name)
		{ return (PWString)_blocks[name]; }
		/// <summary>
		/// Format treats a null result as "no format defined".
		/// </summary>
		public PWString GetFormat(string name)
		{ return (PWString)_formats[name]; }

		public PWArray Blocks { get { return _blocks; } }

		public string FormatName { get; set; }
		/// <summary>
		/// For example, TypeName "float" with name "price" gives "float.price", and an empty name
		/// gives just "float".
		/// </summary>
		public void SetFormatName(IPWValue obj,string name)
		{
			FormatName = obj.Info.TypeName + (name.Length > 0 ? "." + name : "");
		}

		public void SetFormatName(string obj,string name)
		{
			FormatName = obj + (name.Length > 0 ? "." + name : "");
		}
		/// <summary>
		/// Picks a format in this order: "TypeName.VariableName", then FormatName, then TypeName
		/// alone. For example, a float stored under "{0:0.00}" prints 3.14159 as "3.14". No format,
		/// or an empty one, falls back to ToString. Any exception is turned into error text instead
		/// of propagating.
		/// </summary>
		public string Format(IPWValue val)
		{
			string name = "";
			string fmt = "";
			try
			{
				PWString pwfmt = null;
				if(val.Info.Name != null)
				{
					pwfmt = GetFormat(string.Format("{0}.{1}",val.Info.TypeName,val.Info.Name));
				}
				if(pwfmt == null && FormatName != null)
				{
					pwfmt = GetFormat(FormatName);
				}
				if(pwfmt == null)
				{
					pwfmt = GetFormat(val.Info.TypeName);
				}
				if(pwfmt == null)
				{
					return val.ToString();
				}
				fmt = pwfmt.ToString();
				if(fmt.Length > 0) return string.Format(fmt,PWObject.Unbox(val));
				return val.ToString();
			}
			catch
			{
				return string.Format("FORMAT error on '{0}'='{1}'",name,fmt);
			}
		}

		/// <summary>
		/// startline is passed to PteScript; Parse supplies it through GetLineNumber when it
		/// evaluates block names.
		/// </summary>
		public IPWValue Evaluate(int startline, string source)
		{
			PteScript script = new PteScript(startline,source);
			return Evaluate(script);
		}
		/// <summary>
		/// A new PteExpression is built for each call and evaluated against the top of the context
		/// stack. The stack is cut back afterwards, even on exceptions.
		/// </summary>
		public IPWValue Evaluate(PteScript prog)
		{
			try
			{
				SaveStack();
				PteExpression expression  = new PteExpression(this,ParseCustomWord);
				return expression.Evaluate(CurrentContext,prog);
			}
			finally
			{
				RestoreStack();
			}
		}

		/// <summary>
		/// cmd names the calling keyword in the error message.
		/// </summary>
		public bool EvaluateBool(PteScript prog,string cmd)
		{
			IPWValue val = Evaluate(prog);
			if(val is PWBool) return ((PWBool)val).Bool;
			throw new PteException(prog,"{0} requires a boolean",cmd);
		}
		public PWArray EvaluateArray(PteScript prog,string cmd)
		{
			IPWValue val = Evaluate(prog);
			if(val is PWArray) return (PWArray)val;
			throw new PteException(prog,"{0} requires an array",cmd);
		}
		/// <summary>
		/// Arguments passed as object[] are flattened one level. For example, ("Sum", 1, new
		/// object[]{2,3}) gives three values and looks up key "sum_3", so the argument count must
		/// match exactly.
		/// </summary>
		public IPWValue CallFunction(string name,params object[] args)
		{
			PWFunction func;
			List<IPWValue> argvalues = new List<IPWValue>(args.Length);
			foreach(object obj in args)
			{
				if(obj is object[])
				{
					foreach(object obj2 in (object[])obj)
					{
						argvalues.Add(PWObject.Box(obj2));
					}
				}
				else
				{
					argvalues.Add(PWObject.Box(obj));
				}
			}
			string key = string.Format("{0}_{1}",name.ToLower(),argvalues.Count);
			if(!_functions.TryGetValue(key,out func))
			{
				throw new PteException("There is no known function '{0}()' with {1} arguments.",name,argvalues.Count);
			}
			return func.Execute(this,argvalues);
		}

		public PWFunction CheckFunction(string name,int argscnt)
		{
			// A negative argscnt looks up the bare lowercased name.
			string key = argscnt < 0 ? name.ToLower() : string.Format("{0}_{1}",name.ToLower(),argscnt);
			PWFunction func;
			if(!_functions.TryGetValue(key,out func))
			{
				return null;
			}
			return func;
		}

		public PWFunction GetFunction(string name,int argscnt)
		{
			PWFunction func = CheckFunction(name,argscnt);
			if(func == null)
			{
				if(argscnt >= 0)
					throw new PteException("There is no known function '{0}()' with {1} arguments.",name,argscnt);
				throw new PteException("There is no known function '{0}()'.",name);
			}
			return func;
		}

		/// <summary>
		/// Starts an empty scope, so the caller's variables are not visible. PopVariableStack must
		/// follow to restore the caller's scope, and it returns the local one.
		/// </summary>
		public void PushVariableStack()
		{
			_stackVariables.Push(_variables);
			_variables = new PWArray();
		}
		public PWArray PopVariableStack()
		{
			PWArray localvar = _variables;
			_variables = _stackVariables.Pop();
			return localvar;
		}

		public void PushTrace(string msg,params object[] args)
		{
			// The message is formatted immediately, not when the trace is read.
			_stackTraceback.Push(string.Format(msg,args));
		}
		public void PushTrace(object obj)
		{
			_stackTraceback.Push(obj);
		}
		public void PopTrace()
		{
			_stackTraceback.Pop();
		}

		/// <summary>
		/// A null loop falls back to the open construct's loop. If there is still none, the magic
		/// variables are removed from the previous loop, which must then exist. The previous loop
		/// is returned so the caller can put it back.
		/// </summary>
		internal PteLoop SetLoopContext(PteLoop loop)
		{
			if(loop == null && CurrentCompound != null)
			{
				loop = CurrentCompound._loop;
			}
			PteLoop old = _currentLoop;
			_currentLoop = loop;
			if(loop == null)
			{
				old.Unset("_Key");
				old.Unset("_Value");
				old.Unset("_Index");
			}
			else
			{
				loop.Set("_Key",loop.CurrentKey);
				loop.Set("_Value",loop.CurrentValue);
				loop.Set("_Index",loop.Index);
				if(loop._valuename != null)
				{
					// Goes through Set, so the value lands in the loop if the loop already holds
					// that name, and in the current scope otherwise.
					Set(loop._valuename,loop.CurrentValue);
				}
			}
			return old;
		}

		public IPWValue Parse(string source)
		{
			PteScript script = new PteScript(0,source);
			StringBuilder buildstr = new StringBuilder(10);
			IPWValue obj = null;
			// Only constructs opened by this source are checked for closing at the end, so nested
			// Parse calls from include and write don't report their caller's open constructs.
			int startdepth = _compoundStack.Count;
			string chunk = "";
			try
			{
				SaveStack();
				while(!script.EOB && !TimedOut)
				{
					try
					{
						System.Text.RegularExpressions.Match str_match = script.NextMatch(reScript,out chunk);
						if(!str_match.Success) break;
						IPWValue val;
						string kwrd = str_match.Groups[1].Value.ToLower();
						// skip if inside of false IF/ELSEIF/ELSE clause
						if(SkipType > 0)
						{
							// Inside a false branch, plain code tags are still parsed so nested
							// if, else and closing words keep the construct stack in step. The
							// text chunk and other tag kinds are dropped.
							if(kwrd.Length == 0)
							{
								Write(ParseStatement(script));
							}
							script.Trim();
							continue;
						}
						// The text before a tag is written before the tag runs, so output keeps
						// source order.
						if(chunk.Length > 0) Write(chunk);
						chunk = "";
						switch(kwrd)
						{
						case "":
							Write(ParseStatement(script));
							break;

						case "=":
							val = Evaluate(script);
							Write(Format(val));
							// If code remains after the expression, control goes to the empty ";"
							// case; otherwise the end of the script is marked.
							if(!script.EOB) goto case ";";
							script.EOB = true;
							break;

						case "block":
							str_match = script.NextMatch(reBlock);
							if(!str_match.Success)
							{
								throw new PteException(script,"BLOCK: Missing name or matching /BLOCK statement");
							}
							// The block name is itself an expression, so `<% block "head" %>`
							// stores the body under "head". The body is stored as raw text and is
							// not parsed here.
							val = Evaluate(script.GetLineNumber(),str_match.Groups[1].Value);
							_blocks[val.ToString()] = new PWString(str_match.Groups[2].Value);
							break;

						case "function":
							str_match = script.NextMatch(reFunction);
							if(!str_match.Success)
							{
								// no function?? may be a fast function without trailing tags
								str_match = script.NextMatch(reFastFunction);
								if(!str_match.Success)
								{
									throw new PteException(script,"FUNCTION: Missing name or matching /FUNCTION statement");
								}
							}
							{
								// check if we need to define a static functions
								string fname = str_match.Groups[1].Value.ToLower();
								// For example, "($A, $b)" gives ["a","b"]. Each name must start
								// with `$` and match reWord once the `$` is removed, and a
								// repeated name is rejected.
								List<string> argvars = new List<string>();
								if(str_match.Groups[2].Value.Length > 0)
								{
									foreach(string arg in str_match.Groups[2].Value.ToLower().Split(','))
									{
										string var = arg.Trim();
										if(var.Length == 0 || var[0] != '$' || !PteScript.reWord.Match(var = var.Substring(1)).Success)
										{
											throw new PteException(script,"FUNCTION {0}: Argument name expected, found '{1}'",fname,var);
										}
										if(argvars.Contains(var))
										{
											throw new PteException(script,"FUNCTION {0}: Duplicate argument name '{1}'",fname,var);
										}
										argvars.Add(var);
									}
								}
								// if this is a custom method validate the class
								if(fname.Contains("."))
								{
									// Only the part before the first dot is checked, as a known
									// object type name.
									string[] p = fname.Split('.');
									string cls = p[0];
									PWObjectType type = PWObjectType.GetType(cls);
									if(type == null)
									{
										throw new PteException(script,"FUNCTION {1}: Unknown class name '{0}'",cls,fname);
									}
								}
								if(!_functions.ContainsKey(fname))
								{
									// dummy on the first time for backward reference functions
									_functions[fname] = new PWFunction(_functions,fname,null,"");
								}
								// Nothing is assigned from this expression; the function table is
								// given to the constructor.
								new PWFunction(_functions,fname,argvars,str_match.Groups[3].Value);
							}
							break;

						case ";":
							break;

						default:
							break;
						}
					}
					catch(PteExit e) { throw e; }
					catch(PteException e) { throw e; }
					catch(Exception e)
					{
						// Non-script exceptions get the first dumped line of each script in the
						// traceback written out with the message, and are then rethrown.
						string trace = "";
						foreach(PteScript ss in PteException.TraceBack)
						{
							string[] ss_dump = ss.Dump();
							trace += (ss_dump[0] + "\n");
						}
						Write(trace + "\n<hr>\n" + e.Message);
						throw e;
					}
					script.Trim();
				}
				// Text after the last tag is written only outside a false branch.
				if(chunk.Length > 0 && SkipType == 0) Write(chunk);
				if(TimedOut)
				{
					Write("\n<hr>\nTimed out on script (120 seconds)");
					return null;
				}
				// The unclosed-construct check is skipped while a function body is running.
				if(_compoundStack.Count > startdepth && _functiondepth == 0)
				{
					Write("\n<hr>\nMissing closing /IF, /WHILE or /FOREACH");
					return null;
				}
				// A `return` statement sets ResultValue.
				obj = script.ResultValue;
			}
			finally
			{
				RestoreStack();
			}
			return obj;
		}

		/// <summary>
		/// Only collects function definitions from the file; no other code in it runs.
		/// </summary>
		public override bool ParseFastScript(string script)
		{
			PteException.TraceBack.Clear();
			try
			{
				string src = File.ReadAllText(script);
				ParseFunctions(src);
				return true;
			}
			catch(PteExit) { }
			return false;
		}

		/// <summary>
		/// Text outside reFastFunction matches is ignored. Bodies are trimmed here, unlike the
		/// tagged form in Parse.
		/// </summary>
		public void ParseFunctions(string source)
		{
				MatchCollection fmc = reFastFunction.Matches(source);
				foreach(Match m in fmc)
				{
					string fname = m.Groups[1].Value.ToLower();
					// check if we need to define a static functions
						List<string> argvars = new List<string>();
						if(m.Groups[2].Value.Length > 0)
						{
							foreach(string arg in m.Groups[2].Value.ToLower().Split(','))
							{
								string var = arg.Trim();
								if(var.Length == 0 || var[0] != '$' || !PteScript.reWord.Match(var = var.Substring(1)).Success)
								{
									throw new PteException("FUNCTION {0}: Argument name expected, found '{1}'",fname,var);
								}
								if(argvars.Contains(var))
								{
									throw new PteException("FUNCTION {0}: Duplicate argument name '{1}'",fname,var);
								}
								argvars.Add(var);
							}
						}
						// if this is a custom method validate the class
						if(fname.Contains("."))
						{
							string[] p = fname.Split('.');
							string cls = p[0];
							PWObjectType type = PWObjectType.GetType(cls);
							if(type == null)
							{
								throw new PteException("FUNCTION {1}: Unknown class name '{0}'",cls,fname);
							}
						}
						if(!_functions.ContainsKey(fname))
						{
							// dummy on the first time for backward reference functions
							_functions[fname] = new PWFunction(_functions,fname,null,"");
						}
						new PWFunction(_functions,fname,argvars,m.Groups[3].Value.Trim());
				}
		}

		/// <summary>
		/// Runs source as bare code without tags and returns what a `return` statement set.
		/// </summary>
		public IPWValue ParseFast(string source)
		{
			PteScript script = new PteScript(0,source);
			try
			{
				SaveStack();
				ParseStatement(script);
				return script.ResultValue;
			}
			finally
			{
				RestoreStack();
			}
		}

		/// <summary>
		/// Writes output directly and always returns an empty string. Each pass handles one
		/// statement, and the loop runs until the end of the script or a `%&gt;` ends the tag.
		/// </summary>
		public string ParseStatement(PteScript prog)
		{
			Match m;
			int start;
			string keyword;
			int outstart = _output.Length;
			try
			{
				while(!TimedOut && !prog.EOB)
				{
					prog.Trim(false);
					// Empty statements made of a lone `;` are skipped.
					if(prog.CurrentChar == ';')
					{
						prog.SkipChar();
						continue;
					}
					string output = "";
					// Reset for each statement, so a format name chosen by one statement doesn't
					// carry into the next.
					FormatName = null;
					start = prog.Pointer;
					prog.prepointer = prog.Pointer;
					m = prog.NextMatch(reKeyword);
					// if no keyword is found, just evaluate the script
					if(!m.Success)
					{
						// skip if inside of false IF/ELSEIF/ELSE clause
						if(SkipType > 0)
						{
							// Inside a false branch, the rest of the line is discarded
							// unevaluated.
							prog.EOLN = true;
							continue;
						}
						Evaluate(prog);
					}
					else
					{
						keyword = m.Groups[1].Value.ToLower();
						// Control words go to PteCompound even inside a false branch, so nesting
						// depth stays correct.
						switch(keyword)
						{
							case "if":
								PteCompound.Save(this,prog,PteCompound.TYPE.IF);
								continue;
							case "elseif":
								PteCompound.Save(this,prog,PteCompound.TYPE.ELSEIF);
								continue;
							case "else":
								// The two words "else if" are handled the same as elseif.
								if(prog.NextWord == "if")
								{
									PteCompound.Save(this,prog,PteCompound.TYPE.ELSEIF);
									continue;
								}
								PteCompound.Save(this,prog,PteCompound.TYPE.ELSE);
								continue;
							case "/if":
								PteCompound.Restore(this,PteCompound.TYPE.IF);
								continue;
							case "foreach":
								PteCompound.Save(this,prog,PteCompound.TYPE.FOREACH);
								continue;
							case "continue":
								PteCompound.Restore(this,PteCompound.TYPE.CONTINUE);
								continue;
							case "break":
								PteCompound.Restore(this,PteCompound.TYPE.BREAK);
								continue;
							case "/foreach":
								PteCompound.Restore(this,PteCompound.TYPE.FOREACH);
								continue;
							case "while":
								PteCompound.Save(this,prog,PteCompound.TYPE.WHILE);
								continue;
							case "/while":
								PteCompound.Restore(this,PteCompound.TYPE.WHILE);
								continue;
							case "/function":
								// a function should never be called
								prog.ResultValue = new PWUndefined();
								// Reaching /function directly ends the script with an undefined
								// result.
								prog.EOB = true;
								goto default;
							default:
								if(SkipType > 0)
								{
									prog.EOLN = true;
									continue;
								}
								// Only the comment keyword returns false, which skips the
								// semicolon check below.
								if(!ParseKeyword(prog,start,keyword)) continue;
								// fall through to drop out and print the output section
								break;
						}
					}
					if(output.Length > 0) Write(output);
					prog.Trim(true);
					// A statement ends at the end of its line or at a `;`, and any `;` present is
					// consumed. Two statements on one line need a `;` between them.
					if(!prog.EOLN || prog.CurrentChar == ';') prog.Expect(';');
				}
			}
			catch(PteEOB)
			{
				// A `%>` keyword ends this code tag and lets Parse continue with the following
				// text.
				prog.EOB = true;
			}
			return "";
		}

		/// <summary>
		/// Parse keyword actions
		/// </summary>
		/// <param name="prog"></param>
		/// <param name="keywrdstart"></param>
		/// <param name="keyword"></param>
		/// <returns>true if output should be printed</returns>
		private bool ParseKeyword(PteScript prog,int keywrdstart,string keyword)
		{
			IPWValue val;
			int ptr = 0;
			switch(keyword)
			{
				case "%>":
					// start of script end
					throw new PteEOB();
				case "//":
					// single line comment
					prog.EOLN = true;
					return false;
				case "include":
					// suppress any unparsed output
					val = Evaluate(prog);
					if(!(val is PWString)) throw new PteException(prog,"INCLUDE requires a string");
					{
						// Slashes become backslashes and doubled backslashes collapse. For
						// example, Path "C:\site" with "inc/head.pte" gives
						// "C:\site\inc\head.pte".
						string file = (Path + "\\" + val.ToString().Replace('/','\\')).Replace("\\\\","\\");
						if(!File.Exists(file))
						{
							throw new PteException(prog,"Can not include file '{0}'",file);
						}
						PushTrace("Script: {0}",file);
						// The included file runs in this parser, so it shares variables, functions
						// and the construct stack.
						Parse(File.ReadAllText(file));
						PopTrace();
					}
					break;
				case "library":
					// suppress any unparsed output
					val = Evaluate(prog);
					if(!(val is PWString)) throw new PteException(prog,"LIBRARY requires a string");
					{
						string file = (Path + "\\" + val.ToString().Replace('/','\\')).Replace("\\\\","\\");
						if(!File.Exists(file))
						{
							throw new PteException(prog,"Can not include library '{0}'",file);
						}
						PushTrace("Library: {0}",file);
						// A library file contributes only function definitions.
						ParseFunctions(File.ReadAllText(file));
						PopTrace();
					}
					break;
				case "with":
					val = Evaluate(prog);
					//<% with abc %>
					Push(val.Base);
					break;
				case "/with":
					// suppress any unparsed output
					Pop();
					break;
				case "echo":
					// suppress any unparsed output
					do
					{
						val = Evaluate(prog);
						Write(Format(val));
					}
					while(prog.ExpectOptional(','));
					break;
				case "write":
					// suppress any unparsed output
					do
					{
						val = Evaluate(prog);
						// Each value's text is parsed as a template, so any tags in it run.
						Parse(val.ToString());
					}
					while(prog.ExpectOptional(','));
					break;
				case "format":
					// suppress any unparsed output
					val = Evaluate(prog);
					string formatName = val.ToString();
					prog.ExpectWord("AS");
					val = Evaluate(prog);
					_formats[formatName] = new PWString(val.ToString());
					break;
				case "exit":
					// Any comma-separated values on the line are written first. PteExit then ends
					// the run, and RunScript catches it.
					if(!prog.EOLN)
					{
						char peek = prog.PeekChar;
						{
							// exit can take multiple args
							// echo is suppressed
							do
							{
								val = Evaluate(prog);
								Write(Format(val));
							}
							while(prog.ExpectOptional(','));
						}
					}
					throw new PteExit("");
			    case "return":
					// Sets the script's result and stops it; Parse and ParseFast return that
					// result.
					val = Evaluate(prog);
					prog.ResultValue = val;
					prog.EOB = true;
					break;
				default:
					// rewind and normalize the input
					prog.Goto(keywrdstart);
					// script is a statement, expression or function call
					val = Evaluate(prog);
					break;
			}//switch
			return true;
		}
	}
}
