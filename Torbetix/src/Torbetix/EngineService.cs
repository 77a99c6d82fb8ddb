/*
 * Exposes a ScriptEngine through several service interfaces by forwarding each member to it.
 * Pause, stop, stopped status, startup arguments and the primary file therefore always reflect the
 * engine's own current state.
 */
using Torbetix.Ast;

namespace Torbetix
{
    public class EngineService : IPApplicationService, IIreHostService, IEngineStatusService
    {
        public ScriptEngine Engine { get; }
        public EngineService(ScriptEngine engine)
        {
            this.Engine = engine;
        }
        public void Pause() => this.Engine.Pause();
        public void Stop() => this.Engine.Stop();
        public bool IsStoped => this.Engine.IsStoped;
        public string[] StartupArguments
        {
            get => this.Engine.ApplicationArguments;
            set => this.Engine.ApplicationArguments = value;
        }
        public ProduireFile PrimaryProduireFile
        {
            get => this.Engine.PrimaryProduireFile;
        }
    }
}
