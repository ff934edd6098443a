// Stand-in for the SyvaLor COM type library: the spare-key provider class and the question and
// answer model types that 015's ISpareKeyProvider names. There is no COM here, so they are .NET
// classes; the spare key is the recovery-questions credential of the DPFPApi stand-in.
namespace SyvaLor
{
    public class SpareKeyQuestionModel
    {
    }

    public class SpareKeyAnswerModel
    {
    }

    public class SpareKeyProvider
    {
        private const ulong SpareKey = 0x100;

        /// <summary>Deletes the operation user's spare key.</summary>
        public void Delete(RenvaRa.IDPUserOperation userOperation)
        {
            RenvaRa.TokenDeletion.Delete(userOperation, SpareKey);
        }
    }
}
