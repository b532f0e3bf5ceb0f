/*
 * Reads a vendor ID, a period count and series values from the arguments, forecasts with logging
 * on, and prints the extended series and then each logged step's data.
 */
using System;
using System.Linq;
using IdForecast;

// usage: <vendor ID> <number of periods> <series values...>
class Program
{
	static int Main(string[] args)
	{
		Forecast Forecaster;
		try
		{
			// Any failure here, such as a rejected vendor ID, prints the error and exits with code
			// 1.
			Forecaster = new Forecast(args[0]);
		}
		catch (Exception e)
		{
			Console.WriteLine(e.Message);
			return 1;
		}

		int Periods = int.Parse(args[1]);
		double[] Values = args.Skip(2).Select(double.Parse).ToArray();

		double[] Result = Forecaster.PerformForecast(Values, new double[0][], Periods, true);
		Console.WriteLine(string.Join(", ", Result));

		foreach (LogStep Step in Forecaster.Log)
		{
			Console.WriteLine(Step.StepTaken + ": " + string.Join(", ", Step.DataAfterStep));
		}
		return 0;
	}
}
