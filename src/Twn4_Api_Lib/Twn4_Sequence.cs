/*
 * Runs queued transactions one after another, starting each one only when the previous one reports
 * that it is no longer busy. Start fixes the total used in progress reports. NextRun dequeues and
 * starts the next transaction, and the busy handler records each finished transaction and either
 * continues or, with stopOnFirstError, ends the run.
 */
using System.Collections.Generic;
using System.Linq;

namespace TWN4Library.Twn4_Api_Lib
{
    public delegate void SequenceProgressChanged(string busyString, int maxCount, int doneCount);
    public delegate void AllTransactionCompleted(List<Twn4_Transaction> transactions, bool error, bool someTransactionError);

    public class Twn4_Sequence
    {
        private Queue<Twn4_Transaction> transactions;
        private List<Twn4_Transaction> finishedTransactions;
        private AllTransactionCompleted allTransCompleted;
        private SequenceProgressChanged progressChanged;
        private bool stopOnFirstError;
        private int transCount;

        public Twn4_Sequence(bool stopOnFirstError, AllTransactionCompleted allTransCompleted = null, SequenceProgressChanged progressChanged = null)
        {
            this.stopOnFirstError = stopOnFirstError;
            this.progressChanged = progressChanged;
            this.allTransCompleted = allTransCompleted;
            this.transCount = 0;
            this.transactions = new Queue<Twn4_Transaction>();
            this.finishedTransactions = new List<Twn4_Transaction>();
        }

        public void Add(Twn4_Transaction transaction)
        {
            transactions.Enqueue(transaction);
        }

        public void Start()
        {
            transCount = transactions.Count;
            NextRun();
        }

        private void NextRun()
        {
            if (transactions.Count == 0)
            {
                if (allTransCompleted != null)
                {
                    // A transaction counts as failed if its result is null or is a non-VOID result
                    // with Success false. With no finished transactions this is false.
                    var someTransactionError = finishedTransactions.Any(x => x.ResultData == null || (x.ResultData.Type != Twn4_DataType.VOID && x.ResultData.Success == false));
                    allTransCompleted(finishedTransactions, false, someTransactionError);
                }
                return;
            }

            var t = transactions.Dequeue();
            if (progressChanged != null)
            {
                // doneCount is taken after Dequeue, so the first of three transactions reports 1
                // of 3.
                progressChanged(t.BusyString, transCount, transCount - transactions.Count);
            }
            t.BusyStateChanged += OnBusyStateChanged;
            t.Start();
        }

        private void OnBusyStateChanged(object sender, Twn4_StateArgs e)
        {
            var t = sender as Twn4_Transaction;
            if(!t.IsBusy)
            {
                t.BusyStateChanged -= OnBusyStateChanged;
                finishedTransactions.Add(t);
                // A transaction's state is ERROR only after a port error. So even with
                // stopOnFirstError, a failed parse or an unsuccessful reply still lets the run
                // continue.
                if (e.State == Twn4_TransactionState.SUCCESS || stopOnFirstError == false)
                {
                    NextRun();
                }
                else
                {
                    BreakSequence();
                }
            }
        }

        private void BreakSequence()
        {
            if (allTransCompleted != null)
            {
                // The run ends here with both flags true, and any transactions still queued are
                // never started.
                allTransCompleted(finishedTransactions, true, true);
            }
        }
    }
}
