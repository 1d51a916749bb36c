namespace Valnelix.Util.PWEnum
{
	/// <summary>
	/// What a chart or report shows of the logged data.
	/// </summary>
	public enum LogViewType
	{
		Undefined = 0,
		Usage,
		Use = Usage,
		Metering = Usage,
		Cost,
		Costs = Cost,
		Emission,
		CO2Emission = Emission,
		Cumulative,
		Statistics,
		Hours,
		Minutes,
		OccupationChart = Minutes,
		OnOff,
		Gantt,
		Climate,
		ClimateChart = Climate,
		Climate1 = Climate,
		OccupationRoom,
	}
}
