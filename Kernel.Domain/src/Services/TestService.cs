/*
 * Holds a mutex and a counter in static fields shared by every instance. ProbarBloqueo blocks the
 * calling thread while holding the mutex for ten seconds, so calls that overlap wait for one
 * another.
 */
using System.Threading.Tasks;
using System.Threading;
using QRCoder;

namespace Kernel.Domain.Services
{
    public class TestService
    {
        //Static variable shared by all the instances of the class 
        private static volatile Mutex mutex = null;
        private static volatile int num = 1;

        private int myNum;
       
        
        public TestService()
        {
            if (mutex == null)
            {
                mutex = new Mutex();
            }
            // The counter is read before it is incremented, so the first instance gets myNum 2.
            myNum = num + 1;
            num++;
        }

        

        public async Task ProbarBloqueo(int Id)
        {
            mutex.WaitOne();
            Thread.Sleep(10000);
            mutex.ReleaseMutex();
           
        }


    }
}
