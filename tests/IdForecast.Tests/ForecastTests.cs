/*
 * Checks the forecaster's vendor ID validation, trend and seasonal extension, the step log and its
 * reset on each call, the skipping of weak causals, and the use of a caller causal's future
 * values, comparing series to nine decimals.
 */
using System;
using System.Linq;
using IdForecast;
using Xunit;

namespace IdForecast.Tests
{
	public class ForecastTests
	{
		const string Vendor = "ABCDEFGHIJKLMNOPQRST";

		static void AssertSeries(double[] Expected, double[] Actual)
		{
			Assert.Equal(Expected.Length, Actual.Length);
			for (int i = 0; i < Expected.Length; i++)
				Assert.Equal(Expected[i], Actual[i], 9);
		}

		// job: create a forecaster for a vendor
		[Fact]
		public void VendorIdMustHave20Characters()
		{
			new Forecast(Vendor);
			Exception e = Assert.Throws<Exception>(() => new Forecast("short"));
			Assert.Equal("Invalid vendor ID : short", e.Message);
		}

		// job: forecast a series
		[Fact]
		public void LinearSeriesContinuesItsTrend()
		{
			double[] Data = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 };
			// Three periods are appended to the 12 inputs, so the 15 values continue the step of 2
			// after 32.
			double[] Result = new Forecast(Vendor).PerformForecast(Data, new double[0][], 3, false);
			AssertSeries(Data.Concat(new double[] { 34, 36, 38 }).ToArray(), Result);
		}

		// job: log the steps
		[Fact]
		public void LogListsEachStepWithTheSeriesAfterIt()
		{
			double[] Data = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 };
			Forecast Forecaster = new Forecast(Vendor);
			double[] Result = Forecaster.PerformForecast(Data, new double[0][], 3, true);
			LogStep[] Log = Forecaster.Log;

			Assert.Equal(new[] { "Original Data", "Removed Linear Trend", "Performed forecast ", "Added Linear Trend" },
				Log.Select(Step => Step.StepTaken));
			AssertSeries(Data, Log[0].DataAfterStep);
			// Detrending this straight line leaves a constant 8 for all 12 points, and the
			// forecast step then extends it to 15 points.
			AssertSeries(Enumerable.Repeat(8.0, 12).ToArray(), Log[1].DataAfterStep);
			AssertSeries(Enumerable.Repeat(8.0, 15).ToArray(), Log[2].DataAfterStep);
			AssertSeries(Result, Log[3].DataAfterStep);
		}

		[Fact]
		public void LogIsEmptyWithoutCreateLogAndReplacedByEachCall()
		{
			double[] Data = { 5, 9, 5, 9, 5, 9, 5, 9 };
			Forecast Forecaster = new Forecast(Vendor);
			Forecaster.PerformForecast(Data, new double[0][], 2, true);
			Assert.Equal(4, Forecaster.Log.Length);
			// A second logged call still gives four steps, so the log is replaced rather than
			// appended, and a call without logging empties it.
			Forecaster.PerformForecast(Data, new double[0][], 2, true);
			Assert.Equal(4, Forecaster.Log.Length);
			Forecaster.PerformForecast(Data, new double[0][], 2, false);
			Assert.Empty(Forecaster.Log);
		}

		[Fact]
		public void WeakCausalsAreNotRemovedSoNoiseForecastsItsMean()
		{
			// every causal explains less than 0.3 of this series
			double[] Data = { 4, 7, 3, 5, 6, 3, 5 };
			Forecast Forecaster = new Forecast(Vendor);
			double[] Result = Forecaster.PerformForecast(Data, new double[0][], 2, true);
			// The values sum to 33, so all 7 history points and the 2 forecasts equal the mean
			// 33/7, and no removal step is logged.
			AssertSeries(Enumerable.Repeat(33.0 / 7, 9).ToArray(), Result);
			Assert.Equal(new[] { "Original Data", "Performed forecast " }, Forecaster.Log.Select(Step => Step.StepTaken));
		}

		[Fact]
		public void SeasonalityCarriesItsCycleIntoTheFuture()
		{
			double[] Data = { 1, 2, 6, 1, 2, 6, 1, 2, 6, 1, 2, 6 };
			double[] Result = new Forecast(Vendor).PerformForecast(Data, new double[0][], 4, false);
			// The 3-period cycle 1, 2, 6 carries on through the 4 future periods.
			AssertSeries(Data.Concat(new double[] { 1, 2, 6, 1 }).ToArray(), Result);
		}

		[Fact]
		public void CallerCausalSuppliesTheFuturePeriods()
		{
			double[] Promo = { 0, 1, 0, 0, 0, 1, 1, 0, 1, 0, 1 };
			// Promo has 11 values: the first 8 shape the history as 50 or 70, and the last 3 drive
			// the 3 forecast periods.
			double[] Data = Promo.Take(8).Select(p => 50 + 20 * p).ToArray();
			Forecast Forecaster = new Forecast(Vendor);
			double[] Result = Forecaster.PerformForecast(Data, new[] { Promo }, 3, true);
			AssertSeries(Promo.Select(p => 50 + 20 * p).ToArray(), Result);
			Assert.Equal("Removed User genereted causal", Forecaster.Log[1].StepTaken);
		}
	}
}
