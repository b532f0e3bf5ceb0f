using System;
using System.Collections;

namespace IdForecast
{
	// <summary>
	// Generates a forecast from time series data
	// </summary>
	public class Forecast
	{
		// stores log entries
		public ArrayList _Log = new ArrayList();
		// create log entries?
		private bool LogSteps = false;
	
	
		// <summary>
		// Creates a forecaster for a vendor
		// </summary>
		public Forecast(string Vendor) 
		{
			// check vendor
			// vendor must be 20 chars to anonymous identification
			if (Vendor.Length!= 20)
			{
				// The ID is only length-checked and not stored.
				throw new Exception("Invalid vendor ID : " + Vendor);
			}		
		}

		// <summary>
		// Calculates forecast from a time series
		// Includes causals in forecast based on 
		// degree which they account for variation
		// </summary>
		// <returns>returns forecast</returns>
		public double[] PerformForecast(double[] Data, double[][] CausalPassedIn, int NumberOfPeriods, bool CreateLog) 
		{			
			// copy passed in value
			LogSteps = CreateLog;
			// Each call replaces the log, so Log only reflects the most recent forecast.
			_Log = new ArrayList();
		
			// create log
			if (LogSteps)
			{
				// Logs copy the series, because Data and later Output change in place.
				double[] Copy = new double[Data.Length];
				Array.Copy(Data, 0, Copy, 0, Data.Length);
				_Log.Add(new LogStep("Original Data",Copy));			
			}
		
			// generate data 
			CausalInfo[] CausalList = Causals(Data, NumberOfPeriods, CausalPassedIn);					
		
			// remove causals
			double[] Output = new double[Data.Length];
			Array.Copy(Data, 0, Output, 0, Output.Length);
			int RemoveIndex = 1;			
			// Each pass subtracts the strongest remaining causal from Output and numbers it
			// through RemoveIndex, starting at 1, because 0 in CausalInfo.RemovedIndex means never
			// removed.
			RemoveBestCausal(Data, Output, CausalList, ref RemoveIndex);				
			
			// generate forecast
			double[] Forecast = new double[Data.Length + NumberOfPeriods];
			// Every period, past and future, starts from the mean of the residual left once the
			// causals are removed; the causals supply all later variation.
			double Avg = Average(Output);			
			
			for (int i = 0; i < Forecast.Length; i++)
			{				
				Forecast[i] = Avg;
			}
			
			// create log
			if (LogSteps)
			{
				double[] Copy = new double[Forecast.Length];
				Array.Copy(Forecast, 0, Copy, 0, Forecast.Length);
				_Log.Add(new LogStep("Performed forecast ",Copy));			
			}			

			// add causals
			RemoveIndex = 1;
			// Restarting at 1 adds effects back in the same order they were removed, each with the
			// slope recorded at removal. Causals are sized Data.Length + NumberOfPeriods, so they
			// also cover the future periods.
			AddCausalEffects(Forecast, CausalList, ref RemoveIndex);

			return Forecast;

		}
		

		// math helper functions
		private double Sum(double[] Data) 
		{
			double Total = 0;
			foreach (double Number in Data) 
			{
				Total += Number;
			}
			return(Total);
		}

		// calculates average
		private double Average(double[] Data) 
		{
			if (Data.Length == 0)
				return 0;
			return(Sum(Data)/Data.Length);
		}
		

		// calculates slope of linear regression
		private double Slope(double[] Xs, double[] Ys) 
		{
			double A = Xs.Length * Sum(MultiplyXY(Xs, Ys)) - Sum(Xs) * Sum(Ys);
		
			double B = Xs.Length * Sum(Square(Xs)) - Math.Pow(Sum(Xs), 2);
					
			// The result is the least-squares slope, (n*Sum(xy) - Sum(x)*Sum(y)) / (n*Sum(x^2) -
			// Sum(x)^2). For X = 1,2,3 and Y = 2,4,6 it gives (3*28 - 6*12)/(3*14 - 36) = 12/6 =
			// 2.
			return(A/B);
		}
			double[] SubtractFromRange(double[] Range, double Value) 
	{
		double[] Result = new double[Range.Length];
		for(int i = 0; i < Range.Length; i++) 
		{
			Result[i] = Range[i] - Value;
		}
		return(Result);
	}
	
		// calculates intercept of the linear regression
		private double Intercept(double[] Xs, double[] Ys) 
		{
			double Y = Average(Ys);
			double X = Slope(Xs,Ys) * Average(Xs);
			return(Y-X);
		}
	
		// squares the content of an array
		private double[] Square(double[] values) 
		{
			double[] Squared = new double[values.Length];
			
			for(int i = 0; i < values.Length; i++) 
			{
				Squared[i]=values[i]*values[i];
			}
			
			return(Squared);
		}	
	
		// x and y multipled
		private double[] MultiplyXY(double[] Xs, double[] Ys) 
		{
			double[] XYProducts = new double[Xs.Length];
			
			for(int i = 0; i < Ys.Length; i++) 
			{
				XYProducts[i] = Xs[i] * Ys[i];
			}
			
			return(XYProducts);
		} 
	
		// calculate r squared
		private double RSQ(double[] Xs, double[] Ys) 
		{

			double A = Xs.Length * Sum(MultiplyXY(Xs, Ys)) - Sum(Xs) * Sum(Ys);


			double B = Xs.Length * Sum(Square(Xs)) - Math.Pow(Sum(Xs), 2);
		
			// Here B and C are the square roots of n times the sum of squares minus the squared
			// sum, for X and Y. The result is the squared Pearson correlation, always in 0..1
			// apart from rounding.
			B = Math.Pow(B,0.5);
		
			double C = Ys.Length * Sum(Square(Ys)) - Math.Pow(Sum(Ys), 2);
		
		
			C = Math.Pow(C,0.5);					
			
			return(Math.Pow(A / (B*C),2));
		}
	
		// array of numbers increasing by 1 from 1
		private double[] LinearTrendData(int Count) 
		{
			double[] Data = new double[Count];
			for (int i = 0; i < Data.Length; i++) 
				Data[i] = i+1;
			return (Data);
		}

		// array of 1,2,4,8,16.... powers of 2
		private double[] PowerTrendData(int Count) 
		{
			double[] Data = new double[Count];
			for (int i = 0; i < Data.Length; i++)
				Data[i] = Math.Pow(2,i);
			// The values double each period, so long series overflow to infinity once the index
			// passes about 1023.
			return(Data);

		}

		// returns seasonality of data by averaging
		// seasonality periods together
		private double[] SeasonalityData(double[] Data, int Seasonality, int NumberOfForecasts) 
		{
			// seasonality totals by period
			double[] SeasonTotals = new double[Seasonality];
			int[] SeasonCounts = new int[Seasonality];
			
			// counter for seasonality sums
			int SeasonCounter = 0;

			// generate seasonality totals
			for (int i=0;i<Data.Length;i++) 
			{
				SeasonTotals[SeasonCounter]=SeasonTotals[SeasonCounter]+Data[i];
				SeasonCounts[SeasonCounter]=SeasonCounts[SeasonCounter]+1;
				
				SeasonCounter++;
				// The counter wraps to 0 after Seasonality-1. For a length of 3, positions run
				// 0,1,2,0,1,2, so future periods continue the same cycle.
				if (SeasonCounter > Seasonality-1)
					SeasonCounter=0;
			}
			
			// create averages per season
			double[] SeasonAverages = new double[Seasonality];
			for (int i=0;i<Seasonality;i++) 
			{
				if (SeasonCounts[i] != 0)
					SeasonAverages[i] = SeasonTotals[i]/SeasonCounts[i];
				else
					SeasonAverages[i] = 0;
			}
			
			// generate data
			double[] SeasonData = new double[Data.Length + NumberOfForecasts];
			SeasonCounter = 0;
			for (int i=0;i<SeasonData.Length;i++) 
			{
				SeasonData[i] = SeasonAverages[SeasonCounter];
				SeasonCounter++;
				if (SeasonCounter > Seasonality-1)
					SeasonCounter=0;
			}

			return(SeasonData);

		}
	
		// generate causal data
		private CausalInfo[] Causals(double[] Data, int NumberOfForecasts, double[][] CausalsPassedIn) 
		{
		
			// holds causals
			ArrayList Causals = new ArrayList();
		
			// add causals passed in
			foreach(double[] CausalData in CausalsPassedIn) 
			{
				Causals.Add(new CausalInfo("User genereted causal",CausalData));
			}
		
		
		
			// add linear trend
			Causals.Add(new CausalInfo("Linear Trend",LinearTrendData(Data.Length + NumberOfForecasts)));
		
			// add power trend
			Causals.Add(new CausalInfo("Power Trend",PowerTrendData(Data.Length + NumberOfForecasts)));
		
		
			// add seasonality
			for (int i = 2; i < Data.Length/2; i++)
			{
				Causals.Add(new CausalInfo("Seasonality " + i.ToString(),SeasonalityData(Data,i,NumberOfForecasts)));
			}
		

			return((CausalInfo [])Causals.ToArray(typeof(CausalInfo)));
		
		}

	
	
		// removes causals recursively, stops when
		// no causals account for an appreciable amount of
		// variation
		private void RemoveBestCausal(double[] OriginalData, double[] AlteredData, CausalInfo[] Causals, ref int RemovedIndex) 
		{
		

			// index of current best causal cause
			int BestIndex = -1;
			// accuracy of current best forecast
			double BestForecastAccuracy = 0;
		

			// generate copy of altered data
			double[] AlteredDataCopy = new double[OriginalData.Length];
			Array.Copy(AlteredData, 0, AlteredDataCopy, 0, AlteredDataCopy.Length);
		


			// process each causal
			for (int i = 0; i < Causals.Length; i++) 
			{
		
				// only examine causals that have not been yet removed
				if (Causals[i].RemovedIndex == 0) 
				{

					// copy series to allow calling procedure to re use
					double[] DataToRemove = new double[OriginalData.Length];
					// Only the first OriginalData.Length values are compared, so every causal must
					// be at least that long. A user causal must also reach Data.Length +
					// NumberOfPeriods, or AddCausalEffect reads past its end.
					Array.Copy(Causals[i].Data, 0, DataToRemove, 0, DataToRemove.Length);
			

					// evaluate causal
					Causals[i].Accuracy = RSQ(DataToRemove, AlteredDataCopy);
			

					// r squared values over 1 indicate too accurate a fit, ignore these
					// r squared values less than 0.3 indicate too weak a fit, ignore these

					if ((Causals[i].Accuracy <= 1.10 ) && 
						(Causals[i].Accuracy >= 0.3 ) && 
						(Causals[i].Accuracy > BestForecastAccuracy)) 
					{

						BestForecastAccuracy = Causals[i].Accuracy;

						BestIndex = i;			

					}
				}
			}
		
		



			// if a best causal was found then remove its impact
			// and recurse
			if (BestIndex != -1) 
			{

				// remove causal, and set index to show removed
				Causals[BestIndex].RemovedSlope = RemoveCausalEffect(AlteredData, Causals[BestIndex]);
				// Setting RemovedIndex marks the causal as used, so no later pass tests it again.
				// Without it, the recursion could choose the same causal indefinitely.
				Causals[BestIndex].RemovedIndex = RemovedIndex;

				// increment removed index
				// used for adding causals back in
				RemovedIndex++;

				// re run test again to see if there are other causals
				RemoveBestCausal(OriginalData, AlteredData, Causals, ref RemovedIndex);

			}

		}
	
		// subtracts causal effect from passed in data
		private double RemoveCausalEffect(double[] Data, CausalInfo Causal) 
		{
		
			// copy causal data, we don't want to lose our original data
			double[] Stripper = new double[Data.Length];
			// Only the historical part of the causal is used for fitting; the full-length
			// Causal.Data is left unchanged for AddCausalEffect.
			Array.Copy(Causal.Data, 0, Stripper, 0, Stripper.Length);
		
			// calculate slope amount to remove data
			double Slope = this.Slope(Stripper, Data);
			

			// remove causal from data
			for (int i = 0; i < Data.Length; i++) 
			{
				// Only slope times causal is subtracted, never an intercept. Any offset stays in
				// the residual and enters the average.
				Data[i] = Data[i] - (Slope*Causal.Data[i]);
			}
		
			// create log
			if (LogSteps)
			{
				double[] Copy = new double[Data.Length];
				Array.Copy(Data, 0, Copy, 0, Data.Length);
				_Log.Add(new LogStep("Removed " + Causal.Name,Copy));			
			}
		
			// return removed slope so we can add it back in 
			// at the right position
			return(Slope);		
		}
	
		// returns causal effect to data
		private void AddCausalEffect(double[] Data, CausalInfo Causal) 
		{
			for (int i=0; i < Data.Length; i++) 
			{
				Data[i] = Data[i] + (Causal.RemovedSlope*Causal.Data[i]);
			}
			// create log
			if (LogSteps)
			{
				double[] Copy = new double[Data.Length];
				Array.Copy(Data, 0, Copy, 0, Data.Length);
				_Log.Add(new LogStep("Added " + Causal.Name,Copy));			
			}
		
		}

		// adds causals back to series in the order they were removed
		private void AddCausalEffects(double[] Data, CausalInfo[] Causals, ref int RemovedIndex) 
		{						
			// iterate through causals, find next removed index
			foreach (CausalInfo Causal in Causals)
			{
				if (Causal.RemovedIndex == RemovedIndex) 
				{
					// add causal effect
					AddCausalEffect(Data, Causal);
			
					// increment removed index
					RemovedIndex++;

					// re run test again to see if there are other causals
					AddCausalEffects(Data, Causals, ref RemovedIndex);

				}
			}
		}

		public LogStep[] Log 
		{
			get 
			{
				return((LogStep[])_Log.ToArray(typeof(LogStep)));
			}
		}
	
	}


	// stores causal information
	public struct CausalInfo 
	{
		// stores name of caussal
		public string Name;
	
		// stores r^2 amount of time series that the causal 
		// accounts for
		public double Accuracy;
	
		// stores causal data
		public double[] Data;
	
		// stores index removed
		public int RemovedIndex;
	
		// stores removed slope, helpful for possible
		// addition back into a forecast time series
		public double RemovedSlope;
	
		// create causal
		public CausalInfo(string Name, double[] Data) 
		{
			RemovedIndex = 0;
			RemovedSlope = 0;
			Accuracy = 0;
			this.Name = Name;
			this.Data = Data;
		}
	}
	

	// store log entries
	public struct LogStep 
	{	
		// step taken
		public string StepTaken;
	
		// series after step
		public double[] DataAfterStep;
	
		// create log entry 
		public LogStep (string StepTaken, double[] DataAfterStep) 
		{
			this.StepTaken = StepTaken;
			this.DataAfterStep = DataAfterStep;
		}
	}

}
