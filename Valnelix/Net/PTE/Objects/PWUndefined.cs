using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
	public class PWUndefined : PWObject
	{
		public static void Init()
		{
		}

		public PWUndefined() : base()
		{
		}

		public PWUndefined(PWUndefined val)
		{
		}

		/// <summary>
		/// The static field registers this type under the name "Undefined".
		/// </summary>
		private static PWObjectType _type =  PWObjectType.RegisterType(typeof(PWUndefined), "Undefined");

		public override string ToString()
		{
			return "Undefined";
		}

		public override string ToString(string format)
		{
			return "Undefined";
		}

		public override IPWValue Clone()
		{
			return new PWUndefined();
		}
		
		// Only useful to represent
		public override object Value
		{
			get  {  return null;  }
		}
		
		internal object CouldBeValue
		{
			get;
			set;
		}
		
		
		
		public override object Operate(PteExpression exp, string oper, IPWValue obj2)	{
			switch (oper) {
				case "=": return new PWUndefined();
				case "==": return obj2 is PWUndefined;
				case "!=": return !(obj2 is PWUndefined);
				// "||" yields the right-hand operand. Any operator not listed returns null.
				case "||": return obj2;
			}
			return null;
		}

	}
}
