/// <summary>
/// Step codes as int constants, matching the int code of JaldetecApm.ReportStep.
/// </summary>
public class SELROZAApmCode
{
    public const int Install = 1000;
    public const int LoadedDll = 1020;
    public const int LoadedGameRes = 1030;
}
