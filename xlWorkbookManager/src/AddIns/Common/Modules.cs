namespace ObroVik.AddIns.Common
{
    /// <summary>A part of an add-in that its module drives.</summary>
    public interface IModule
    {
    }

    /// <summary>An add-in module, as the parts it drives see it.</summary>
    public interface IMainModule
    {
        ObroVik.MSO.OBDELIXExcelAppEvents GetEvents();
        ObroVik.MSO.OBDELIXAddinModule Instance { get; }
    }
}
