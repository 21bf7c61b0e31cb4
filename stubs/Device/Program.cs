// The device program: a stand-in for the phone that the app runs on. It launches MainActivity as
// Android's launcher would; standard output is the screen and each line of standard input a touch.
using System;
using System.Threading;

namespace Device
{
	public static class Program
	{
		public static void Main()
		{
			Console.WriteLine("Touch with: " + Phone.Commands + ".");
			var phone = new Phone();
			phone.Launch(typeof(FenriZa.App).Assembly);
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					phone.Touch(line);
				}
				phone.Touch("quit");
			}) { IsBackground = true }.Start();
			phone.Ended.Wait();
		}
	}
}
