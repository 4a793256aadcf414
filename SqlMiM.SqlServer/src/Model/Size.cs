/*
 * Pairs a name with a numeric value; the parameterless constructor leaves Name null and Value zero
 * until they are set.
 */
namespace SqlMiM.SqlServer.Model
{
	public class Size
	{
		public Size()
		{
        }
    	public Size(string name, double value)
		{
			Name = name;
			Value = value;
        }
    	double sizeValue;
    	public double Value
		{
    		get { return sizeValue; }
    		set { sizeValue = value; }
    	}
		string name;
    	public string Name
		{
    		get { return name; }
    		set { name = value; }
    	}
    }
}
