using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class TransactionUtilities
    {
        public static void Commit(Transaction transaction)
        {
            // Only a started transaction is ended. A null one, or one already committed or rolled
            // back, is left alone, so calls can repeat.
            if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
            {
                transaction.Commit();
            }
        }

        public static void RollBack(Transaction transaction)
        {
            if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
            {
                transaction.RollBack();
            }
        }
    }
}
