/*
 * Pairs a register id with the status its auto-register task ended in.
 */
namespace Elysium.K2.AutoRegister
{
    class AutoRegisterTaskResult
    {
        public int RegisterId { get; set; }
        public AutoRegisterTaskResultStatus Status { get; set; }
        public AutoRegisterTaskResult(int registerId, AutoRegisterTaskResultStatus status)
        {
            RegisterId = registerId;
            this.Status = status;
        }
    }
}
