using SelneTro.Models.Interfaces;

namespace SelneTro.Bll.Interfaces
{
    /// <summary>
    /// An editing service over the shared project data, with its logger and transmitter.
    /// </summary>
    public interface IOperitional
    {
        IOperatorData Data { get; }

        SelneTro.Common.Base.ILog Loger { get; }

        ICommunication Transmitter { get; }
    }
}
