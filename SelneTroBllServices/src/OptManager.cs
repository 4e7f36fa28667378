/*
 * Connects a client proxy to one transmitter, then builds six editing services that all share the
 * same project state, logger and transmitter. SetData later swaps the state and rebuilds the
 * services, while the logger and transmitter stay as they are.
 */
using SelneTro.Bll.Interfaces;
using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Infrastructure.Interfaces;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;

namespace SelneTro.Bll.Services
{
    /// <summary>
    /// Creates all editing services over one shared project state, logger and transmitter.
    /// </summary>
    public class OptManager
    {
        /// <summary>
        /// Used here only to build the transmitter.
        /// </summary>
        ISelneTroClient m_clientProxy;
        public ICommunication Transmitter { get; private set; }
        public ILog Loger { get; private set; }
        public IOperatorData OptData { get; private set; }
        public IMediaOperational DefaultMediaOpt { get; private set; }
        public IFilter BasicFilterService { get; private set; }
        public IFilter TextFilterService { get; private set; }
        public IFilter OpenerFilterService { get; private set; }
        public ITransition DefaultTransitionServcie { get; private set; }
        public IFilter DefaultAnimationService { get; private set; }

        public OptManager(ISelneTroClient clientProxy)
        {
            m_clientProxy = clientProxy;
            // Each manager gets its own new OptData until SetData replaces it.
            OptData = new OptData();
            // The process-wide singleton logger, so every service logs through the same instance.
            Loger = SingletonBase<SolreVioLoger>.Instance;
            // Built before the services because each one takes it as a constructor argument.
            // SetData keeps this same transmitter.
            Transmitter = new DefaultTransmitter(m_clientProxy, Loger);
            DefaultMediaOpt = new DefaultMediaOperator(OptData, Loger, Transmitter);
            BasicFilterService = new BasicFilter(OptData, Loger, Transmitter);
            DefaultTransitionServcie = new DefaultTransition(OptData, Loger, Transmitter);
            TextFilterService = new TextFilter(OptData, Loger, Transmitter);
            // Each service receives the OptData instance current at construction.
            OpenerFilterService = new OpenerFilter(OptData, Loger, Transmitter);
            DefaultAnimationService = new DefaultAnimation(OptData, Loger, Transmitter);
        }

        /// <summary>
        /// Replacing OptData rebuilds the services so that they work on the new instance.
        /// </summary>
        public void SetData(IOperatorData optData)
        {
            // Only the state and the six services are replaced. Service references that callers
            // took from this manager earlier still point at the old state.
            OptData = optData;
            DefaultMediaOpt = new DefaultMediaOperator(OptData, Loger, Transmitter);
            BasicFilterService = new BasicFilter(OptData, Loger, Transmitter);
            DefaultTransitionServcie = new DefaultTransition(OptData, Loger, Transmitter);
            TextFilterService = new TextFilter(OptData, Loger, Transmitter);
            OpenerFilterService = new OpenerFilter(OptData, Loger, Transmitter);
            DefaultAnimationService = new DefaultAnimation(OptData, Loger, Transmitter);
        }
    }
}
