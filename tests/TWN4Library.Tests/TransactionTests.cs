/*
 * Checks Twn4_Transaction and Twn4_Sequence. Busy state goes true, then false, around one
 * exchange. A port error ends a transaction at once with null data and the error flag set. Retries
 * each wait for their own reply, and the transaction ends only once. A sequence runs its
 * transactions in order, with progress reported before each one. A sequence set to stop on the
 * first error completes right after that failure.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TWN4Library.Communication;
using TWN4Library.Twn4_Api_Lib;
using Xunit;
using static TWN4Library.Twn4_Api_Lib.Twn4_FunctionFormater;

namespace TWN4Library.Tests
{
    public class TransactionTests
    {
        [Fact]
        public void TransactionParsesReplyWithBusyTrueThenFalse()
        {
            using (var reader = new ReaderStandIn())
            {
                var busy = new List<bool>();
                var done = new TaskCompletionSource<Twn4_StateArgs>();
                var transaction = new Twn4_Transaction(reader.Port, GetVersionString(64), "version");
                transaction.BusyStateChanged += (sender, e) =>
                {
                    // BusyStateChanged fires at start and end, so reading IsBusy here records
                    // true, then false.
                    busy.Add(transaction.IsBusy);
                    if (!transaction.IsBusy)
                    {
                        done.SetResult(e);
                    }
                };
                transaction.Start();

                Assert.True(done.Task.Wait(10000));
                Assert.Equal("Reader stand-in 1.00", transaction.ResultData.SYSGetVersionStringReturnType.Version);
                Assert.Equal(new[] { true, false }, busy);
                // The end event's arguments carry the final state, SUCCESS.
                Assert.Equal(Twn4_TransactionState.SUCCESS, done.Task.Result.State);
            }
        }

        [Fact]
        public void PortErrorEndsTransactionWithNullAndError()
        {
            var port = new USBPort();
            port.Connect("/nonexistent/tty");
            var ends = new List<(Twn4_Data, bool)>();
            // With a port that cannot open, the end callback runs before Start returns, with null
            // data and error true.
            new Twn4_Transaction(port, SearchTag(10), null, (data, error) => ends.Add((data, error))).Start();
            Assert.Equal(new[] { ((Twn4_Data)null, true) }, ends);
        }

        [Fact]
        public void RetryWaitsForItsOwnReplyAndEndsOnce()
        {
            using (var reader = new ReaderStandIn(""))
            {
                int replies = 0;
                var ends = new List<Twn4_Data>();
                var busy = new List<bool>();
                reader.Port.DataReceived += (sender, e) => Interlocked.Increment(ref replies);
                // A try count of 2 on an empty field means the first try plus two retries: 3
                // replies, one end callback reporting no success, and one busy change each way.
                var transaction = new Twn4_Transaction(reader.Port, SearchTag(10), null, (data, error) => ends.Add(data), 2);
                transaction.BusyStateChanged += (sender, e) => busy.Add(transaction.IsBusy);
                transaction.Start();
                Thread.Sleep(2000);

                Assert.Equal(3, replies);
                Assert.False(Assert.Single(ends).Success);
                Assert.Equal(new[] { true, false }, busy);
            }
        }

        [Fact]
        public void SequenceRunsInOrderWithProgressAndReportsFailedTransaction()
        {
            using (var reader = new ReaderStandIn(""))
            {
                var log = new List<string>();
                var completed = new TaskCompletionSource<(List<Twn4_Transaction>, bool, bool)>();
                // false lets the sequence run on after a failing transaction.
                var sequence = new Twn4_Sequence(false, (list, error, someError) => completed.SetResult((list, error, someError)),
                    (busyString, maxCount, doneCount) => log.Add(busyString + " " + doneCount + " of " + maxCount));
                var transactions = new[] { ("version", GetVersionString(64)), ("search", SearchTag(10)), ("beep", Beep(50, Twn4_Periph_Beep_Frequency.BEEP_FREQUENCY_HIGH, 100, 0)) }
                    .Select(s => new Twn4_Transaction(reader.Port, s.Item2, s.Item1, (data, error) => log.Add(s.Item1 + " done"))).ToList();
                transactions.ForEach(sequence.Add);
                sequence.Start();

                Assert.True(completed.Task.Wait(10000));
                // Each progress line comes before its transaction's own callback, with the count
                // starting at 1.
                Assert.Equal(new[] { "version 1 of 3", "version done", "search 2 of 3", "search done", "beep 3 of 3", "beep done" }, log);
                Assert.Equal(transactions, completed.Task.Result.Item1);
                // The error flag is false because the sequence was not stopped; someError is true
                // because the search found no card.
                Assert.Equal((false, true), (completed.Task.Result.Item2, completed.Task.Result.Item3));
            }
        }

        [Fact]
        public void StopOnFirstErrorEndsSequenceAndLeavesTheRestNotRun()
        {
            var port = new USBPort();
            port.Connect("/nonexistent/tty");
            var ends = new List<string>();
            var completed = new List<(int, bool, bool)>();
            // true stops at the first failure; the completion list holds only the transaction that
            // ran.
            var sequence = new Twn4_Sequence(true, (list, error, someError) => completed.Add((list.Count, error, someError)));
            foreach (var name in new[] { "first", "second", "third" })
            {
                sequence.Add(new Twn4_Transaction(port, SearchTag(10), name, (data, error) => ends.Add(name)));
            }
            sequence.Start();

            // Only the first callback runs; the second and third transactions never start.
            Assert.Equal(new[] { "first" }, ends);
            Assert.Equal(new[] { (1, true, true) }, completed);
        }
    }
}
