/*
 * Pings a host and reports the outcome through the shared log. execute sends SendCount
 * asynchronous pings, each on its own Ping object, all tagged with one token object. It then polls
 * every 10 ms until a reply arrives, every send fails, an error aborts the run, or the wait runs
 * out. PingCompletedCallback sets the success, fails, abort and reply fields that the polling loop
 * reads. DisplayReply formats the stored reply afterwards.
 */
using System.Drawing;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System;

namespace ipTools {
	public class _Ping {
		
		protected _GUIlog log;
		protected bool success;
		protected bool abort;
		/// <summary>
		/// Counts cancelled or errored pings; execute gives up once this reaches SendCount.
		/// </summary>
		protected int fails;
		protected PingReply reply;
		protected int SendCount;
		protected string host;
		/// <summary>
		/// Token passed to every SendAsync; the callback ignores completions carrying any other
		/// token.
		/// </summary>
		protected object call;
		
		public  _Ping() {
			log = _GUIlog.getInstance();
			SendCount = 4;
		}
		
		public bool execute(string host) {
			int loopTimeout;
			PingReply replyCopy;
			Ping pinger;
			Color clr;
			
			if (host != null && host.Length > 0) {
				this.host = host;
				success = false;
				abort = false;
				fails = 0;
				// A fresh token per run means late completions from an earlier execute are
				// discarded.
				call = new object();
				
				//si creo un solo hilo para envar múltiples pings rápidos la respuesta del último ping no llega nunca. 
				//Tal parece que usar diferentes hilos es la solución.
				for (int i = 1; i <= SendCount; i++) {
					// Stops sending once a callback has flagged an error.
					if(abort)
						break;
					
					pinger = new Ping();
					pinger.PingCompleted += new PingCompletedEventHandler(PingCompletedCallback);
					
					string UnString = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
					byte[] UnByteArray = Encoding.ASCII.GetBytes(UnString);
					PingOptions UnOption = new PingOptions(64, true);
					
					try {
						// The 12000 ms ping timeout is longer than the roughly 3 s polling window
						// below, so polling can expire first.
						pinger.SendAsync(host, 12000, UnByteArray, UnOption, call);
					}catch(Exception s) {
						log.write(String.Concat("Error sending ping: ", s.ToString()));
						return false;
					}
				}
				
				// 300 passes of a 10 ms sleep give at least 3 s of waiting; DoEvents pumps
				// messages so completion callbacks can run meanwhile.
				for (loopTimeout = 0; loopTimeout < 300; loopTimeout++) {
					Thread.Sleep(10); // 10 ms
					
					if(abort)
						return false;
					else if (fails == SendCount) {
						log.write("No response from peer: " + host);
						return false;
					}else if (success)
						break;
					Application.DoEvents();
				}
				
				// The counter only reaches 300 when the loop ends without a break.
				if (loopTimeout == 300) {
					log.write("No response from peer(timedout): " + host);
					return false;
				}
				
				replyCopy = reply;
				// success is set for any completion without an error, including replies with a
				// non-success status such as TimedOut, so Status decides the result.
				if ( replyCopy != null && replyCopy.Status == IPStatus.Success) {
					return true;
				}else{
					return false;
				}
			}else{
				clr = System.Drawing.Color.Red;
				log.write("Error: ping.execute() can't ping empty hostname.", clr);
				return false;
			}
		}
		
		public void DisplayReply() {
			string strReply;
			PingReply rply = reply;
			
			if ( rply != null ) {
				if (rply.Status == IPStatus.Success)
				{
					strReply = "Reply from " + reply.Address.ToString() + ":";
					strReply = strReply + " bytes=" + reply.Buffer.Length;
					if (reply.RoundtripTime > 0)
					strReply = strReply + " time=" + reply.RoundtripTime + "ms";
					else
					strReply = strReply + " time<1ms";
					strReply = strReply + " TTL=" + reply.Options.Ttl;
					strReply = strReply + " DF=" + reply.Options.DontFragment;
					log.write(strReply);
				}
				else
				{
					log.write("No reply from " + reply.Address.ToString());
				}
			}
		}
		
		protected void PingCompletedCallback(object sender, PingCompletedEventArgs e) {
			((Ping)sender).Dispose();
			if (e.UserState != call)
				return;
			if (e.Cancelled)
			{
				log.write("Ping canceled.");
				fails += 1;
				
			}
			else if ((e.Error != null))
			{
				if(!abort)
					log.write("Ping failed: " + e.Error.ToString());
				
				fails += 1;
				// The first error aborts the run, which makes execute return false at its next
				// poll and silences logging of later errors.
				abort = true;
			}
			else 
			{
				reply = e.Reply;
				success = true;
			}
		}
	}
}
