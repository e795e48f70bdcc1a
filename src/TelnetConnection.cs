/*
 * Wraps a TCP client for a line-oriented Telnet session carrying SCPI-style commands. The
 * constructor pings the host first and connects only if the ping succeeds, optionally opening a
 * rotating log of the traffic. Writes append a newline and send ASCII. ParseTelnet strips Telnet
 * negotiation from incoming bytes, answers it and passes on only data. ReceiveCommandReply polls
 * ParseTelnet and runs a small state machine to cut one reply out of the accumulated text.
 * ParseRAW_tcp reads bytes unfiltered and uses CHECK_CONNECTION to tell an idle link from a
 * dropped one.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.Linq;

using System.IO;
using System.Data;

namespace SelsaRa
{
    class TelnetConnection
    {
        /// <summary>
        /// Telnet command bytes: IAC introduces a command, and the four verbs negotiate the option
        /// byte that follows them.
        /// </summary>
        enum Verbs
        {
            WILL = 251,
            WONT = 252,
            DO = 253,
            DONT = 254,
            IAC = 255
        }

        enum Options
        {
            SGA = 3
        }
        private bool TelnetLogFileEn ;

        /// <summary>
        /// Stages of ReceiveCommandReply: locate the reply start, confirm its first character, wait
        /// for its terminator, or stop on timeout or error.
        /// </summary>
        enum WaitReplyState
        {
            WaitEchoCMD = 0,
            CheckStartReply, WaitEndReply, TimeOut, Error, Finish
        }

        /// <summary>
        /// Limit for a whole reply, measured from the start of the ReceiveCommandReply call.
        /// </summary>
        private const int TimeForWaitReplayMs = 6000;
        public TcpClient tcpSocket;

        public StreamWriter TelnetLogFile;

        SensorWindow SW;

        public Socket MySocket;
        /// <summary>
        /// OK is true once the TCP connection is open, even if the log file could not be created;
        /// it is false when the ping fails or connecting throws.
        /// </summary>
        public TelnetConnection(string Hostname, int Port, out bool OK, SensorWindow SWT)
        {
			TelnetLogFileEn = GlobalFunctions.DebugModeEn;
            SW = SWT ;
            TelnetLogFile = null;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
				
                if (GlobalFunctions.CheckConnectionsPing(Hostname))
				{
                	tcpSocket = new TcpClient(Hostname, Port);
                	MySocket = tcpSocket.Client;
                	tcpSocket.SendTimeout = 2000;
                	tcpSocket.ReceiveBufferSize = 10000000;
                	OK = true;
                	try
                	{
                    	if (TelnetLogFileEn)
                    	{
                        	string FileName = "TELNET(" + Hostname + ")";

                        	// Rotates older logs, starting with the oldest, so each file is copied
                        	// onward before it is overwritten: .buf becomes _1, _1 becomes _2, and
                        	// so on, and the previous _4 is replaced.
                        	if (File.Exists(FileName + "_3.buf")) File.Copy(FileName + "_3.buf", FileName + "_4.buf", true);
                        	if (File.Exists(FileName + "_2.buf")) File.Copy(FileName + "_2.buf", FileName + "_3.buf", true);
                        	if (File.Exists(FileName + "_1.buf")) File.Copy(FileName + "_1.buf", FileName + "_2.buf", true);
                        	if (File.Exists(FileName + ".buf")) File.Copy(FileName + ".buf", FileName + "_1.buf", true);

                        	TelnetLogFile = new StreamWriter("TELNET(" + Hostname + ").buf", false, System.Text.Encoding.Default);
                    	}
                	}
                	catch
                	{
                	    TelnetLogFileEn = false;
                		TelnetLogFile = null;
                	}
				}
				else
					OK = false;
            }
            catch
            {
            	OK = false;
            }
            Cursor.Current=Cursors.Default;
        }

        public void TelnetLogFileFlush()
        {
        	if(TelnetLogFile!=null) TelnetLogFile.Flush();
        }
        
        
        /// <summary>
        /// Returns true only when the link was still connected and has now been closed; the log is
        /// closed in every case.
        /// </summary>
        public bool TelnetDisconnection()
        {
        	if(TelnetLogFile!=null)
        	{
        		TelnetLogFile.Close();
        		TelnetLogFile = null;
        	}
	        try
    	    {
        		// A link the remote side dropped is closed too, so its socket is released.
        		if (!ConnectionStatus())
        		{
        			if (tcpSocket != null) tcpSocket.Close();
        			return false;
        		}
     			tcpSocket.Close();
     			return true;
   	      	}
        	catch
         	{
         		return false;
         	}
        }
        
        public void WriteLine(string cmd)
        {
            cmd += "\n";
            Write(cmd);
            if(TelnetLogFile!=null)
            	TelnetLogFile.Write(GlobalFunctions.DateTimeString()+"Write : "+GlobalFunctions.CangeBinaryCodesToString(cmd));
        }

        public void Write(string cmd)
        {
            // When not connected, the text is dropped with no error reported to the caller.
            if (!ConnectionStatus()) return;
            cmd = cmd.Replace("\0xFF", "\0xFF\0xFF");
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(cmd);
            tcpSocket.GetStream().Write(buf, 0, buf.Length);
        }


        /// <summary>
        /// ANS receives the extracted reply, ultimateReplay all text received during the call, and
        /// TimeOutUs the elapsed time in microseconds. The loop polls without sleeping and advances
        /// at most one state per pass. Example with echo on: inCMD "*IDN?" and received
        /// "*IDN?\n*X\r" give StartIndex 0+5+1 = 6, where '*' passes the check; the '\r' is then
        /// found at 8, and ANS is Substring(6, 3) = "*X\r".
        /// </summary>
        public bool ReceiveCommandReply(string inCMD, out string ANS, out string ultimateReplay, out int TimeOutUs)
        {
            WaitReplyState CurrentState = WaitReplyState.WaitEchoCMD;
            ANS = "?FAIL\r\n";
            TimeOutUs=0;
            double ElapsedMs;
            StringBuilder sb = new StringBuilder();
            DateTime Start = DateTime.Now;
            
            char cmdSCPI1='*';   
            char cmdSCPI2='?';   
            string endChar = "\r";   
                        

            int StartIndex=0, EndIndex=0;
            bool Bool_FOR = true;

            ultimateReplay="";
            if (!ConnectionStatus())
            {
            	ANS = "?NOT CONNECTION\r\n";
                return false;
            }
            while (Bool_FOR) // receive cycle
            {
                try
                {
                    ParseTelnet(sb);
                    ultimateReplay += sb.ToString();
                    sb.Clear();
                }
                catch
                {
                	if(TelnetLogFile!=null)
                		TelnetLogFile.Write(GlobalFunctions.DateTimeString()+"Telnet receive error"+ultimateReplay);
                    return false;
                }

               ElapsedMs = DateTime.Now.Subtract(Start).TotalMilliseconds;
               TimeOutUs = Convert.ToInt32(1000 * ElapsedMs);
               // The timeout is set before the state step, so it overrides any state, even one
               // that would finish on this pass.
               if (ElapsedMs > TimeForWaitReplayMs) CurrentState =  WaitReplyState.TimeOut;

                switch (CurrentState) // receive cycle automata
                {
                    case WaitReplyState.TimeOut:  // fail receive TimeOut
                		if(TelnetLogFile!=null)
                			TelnetLogFile.Write(GlobalFunctions.DateTimeString()+"Telnet Timeout ("+GlobalFunctions.CangeBinaryCodesToString(ultimateReplay)+")");
                        ANS = "?TELNET TIMEOUT\r\n";
                        return false;

                    case WaitReplyState.WaitEchoCMD:
                    	// With echo on, the reply is expected right after the echoed command and
                    	// one newline; with echo off, the first '*' is used, or, if none has
                    	// arrived, the first '?'.
                    	if(SW.TelnetEchoEnFlag)
                    	{
                    		if(ultimateReplay.Contains(inCMD))
                    		{
                    			CurrentState = WaitReplyState.CheckStartReply;
                    			StartIndex = ultimateReplay.IndexOf(inCMD)+inCMD.Length+"\n".Length;
                    		}
                    	}
                    	else
                    	{
                    		if(ultimateReplay.Contains(cmdSCPI1)) // is any cmd SCPI replay 
							{
								StartIndex = ultimateReplay.IndexOf(cmdSCPI1);
								CurrentState = WaitReplyState.CheckStartReply;
								
							}
                    		else if(ultimateReplay.Contains(cmdSCPI2)) // is any cmd SCPI replay 
							{
								StartIndex = ultimateReplay.IndexOf(cmdSCPI2);
								CurrentState = WaitReplyState.CheckStartReply;
							}
                    	}
                        break;

                    case WaitReplyState.CheckStartReply:
                    	// If the start position has not been received yet, the state stays
                    	// unchanged and is retried on the next pass.
                    	if(StartIndex<ultimateReplay.Length)
                    	{
							char ch =ultimateReplay[StartIndex];
							if((ch==cmdSCPI1)||(ch==cmdSCPI2))
								CurrentState = WaitReplyState.WaitEndReply;
							else
								CurrentState = WaitReplyState.Error;
	                    }
                        break;

                    case WaitReplyState.WaitEndReply:
                    	// Searching from StartIndex ignores any '\r' before the reply, and ANS
                    	// keeps the '\r' as its last character.
                    	int tEndIndex = ultimateReplay.IndexOf(endChar, StartIndex);
                    	if(tEndIndex>-1)
                    	{
                    		EndIndex = tEndIndex;
                            CurrentState = WaitReplyState.Finish;
                        }
                        break;

                    case WaitReplyState.Error:
						if(TelnetLogFile!=null)
                			TelnetLogFile.Write(GlobalFunctions.DateTimeString()+"Receive Error ("+ultimateReplay+")");
                        ANS = "?RECEIVE ERROR\r\n";
                        return false;

                    case WaitReplyState.Finish:
                        ANS = ultimateReplay.Substring(StartIndex, EndIndex-StartIndex+1);
                        if(TelnetLogFile!=null)
                			TelnetLogFile.Write(GlobalFunctions.DateTimeString()+"Read: "+GlobalFunctions.CangeBinaryCodesToString(ultimateReplay));
                        return true;
                }
                if (Bool_FOR == false) break;
            }

            return true;
        }
		///////////////////////////////////////////////////////////////////////////////
	public bool IsConnected
	{
		// TcpClient.Connected reflects the result of the last socket operation, not a live probe
		// of the peer.
		get { return tcpSocket.Connected; }
	}
	public bool ConnectionStatus()
	{
		// The null check lets callers test status before any connection exists or after connecting
		// threw.
		return ((tcpSocket != null) && (IsConnected));
	}


	/// <summary>
	/// Appends every currently available byte without Telnet filtering. When nothing is waiting, it
	/// returns whether the link is still up, so false means the connection is gone rather than
	/// merely idle.
	/// </summary>
	public bool ParseRAW_tcp(System.Collections.Generic.List<byte> data)
	{
	    int Received;
	    if (tcpSocket.Available == 0)
	    {
			return CHECK_CONNECTION();
	    }
	    while (tcpSocket.Available > 0)
	        {
	            Received = tcpSocket.GetStream().ReadByte();
				data.Add((byte)Received);
	        }
	    return true;
	}

	/// <summary>
	/// Probes the link by sending zero bytes in non-blocking mode; any socket exception other than
	/// would-block counts as a broken connection. The socket's previous blocking mode is restored
	/// in every case.
	/// </summary>
	private bool CHECK_CONNECTION()
	{
		bool blockingState = MySocket.Blocking;

		try
		{
			byte[] tmp = new byte[1];

			MySocket.Blocking = false;
			MySocket.Send(tmp, 0, SocketFlags.None);

			return true;
		}
		catch (SocketException e)
		{
			// 10035 == WSSWOULDBLOCK
			if (e.NativeErrorCode.Equals(10035))
				return true;
			else
			{
				return false;
			}
		}
		finally
		{
			MySocket.Blocking = blockingState;
		}
	}


        /// <summary>
        /// Consumes all bytes currently available, appending plain data to sb and answering
        /// negotiation inline; an IAC sequence cut off by end of stream is dropped.
        /// </summary>
        public void ParseTelnet(StringBuilder sb)
        {
            int Received, Verb;
            while (tcpSocket.Available > 0)
            {
                Received = tcpSocket.GetStream().ReadByte();
                if(Received==-1)
                	break;
                switch (Received)
                {
                    case (int)Verbs.IAC:
                        // interpret as command
                        Verb = tcpSocket.GetStream().ReadByte();
                        if(Verb==-1)
							break;
                        switch (Verb)
                        {
                            case (int)Verbs.IAC:
                                // literal IAC = 255 escaped, so append char 255 to string
                                sb.Append((char)Verb);

                                continue;
                            case (int)Verbs.DO:
                            case (int)Verbs.DONT:
                            case (int)Verbs.WILL:
                            case (int)Verbs.WONT:
                                // reply to all options with "WONT", unless it is SGA (suppres go ahead)
                                // SGA is necessary for full-duplex communication
                                int opt = tcpSocket.GetStream().ReadByte();
                                // Checking before anything is written means a truncated sequence
                                // sends no partial reply.
                                if(opt==-1)
											break;
                                tcpSocket.GetStream().WriteByte((byte)Verbs.IAC);
                                if (opt == (int)Options.SGA)
                                    tcpSocket.GetStream().WriteByte(Verb == (int)Verbs.DO ? (byte)Verbs.WILL : (byte)Verbs.DO);
                                else
                                    tcpSocket.GetStream().WriteByte(Verb == (int)Verbs.DO ? (byte)Verbs.WONT : (byte)Verbs.DONT);
                                tcpSocket.GetStream().WriteByte((byte)opt);
                                break;
                        }
                        break;
                    
                    default:
                        // Each data byte becomes one char with the same code, so values 128–255
                        // keep their byte value.
                        sb.Append((char)Received);
                        break;
                }
            }
        }

    }
}
