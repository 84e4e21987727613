/*
 * Reports whether an operation succeeded and, on failure, why; Success leaves failInfo null.
 */
namespace ProjectAutomata
{
	public struct WGResult 
	{
	    public bool successful;
		public string failInfo;

	    public static WGResult Fail(string reason) 
		{
	        return new WGResult 
			{
				successful = false,
				failInfo = reason
			};
	    }

	    public static WGResult Success() 
		{
	        return new WGResult 
			{
				successful = true
			};
	    }
	}
}
