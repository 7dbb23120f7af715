using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class SubTransactionUtilities
    {
        /// <summary>
        /// The caller owns the started subtransaction and ends it through Commit or RollBack below.
        /// </summary>
        public static SubTransaction Start(Document document)
        {
            SubTransaction subTransaction = new SubTransaction(document);
            subTransaction.Start();
            return subTransaction;
        }

        public static void Commit(SubTransaction subTransaction)
        {
            // A null subtransaction, or one already ended, is passed over, so repeated calls do
            // nothing.
            if (subTransaction != null && subTransaction.GetStatus() == TransactionStatus.Started)
            {
                subTransaction.Commit();
            }
        }

        public static void RollBack(SubTransaction subTransaction)
        {
            if (subTransaction != null && subTransaction.GetStatus() == TransactionStatus.Started)
            {
                subTransaction.RollBack();
            }
        }
    }
}
