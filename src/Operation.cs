/*
 * Holds one trade leg: a buy or sell of a spot position, call or put, with its volume, strike or
 * price, premium, optional expiration and settlement dates, and ticket. The parameterless
 * constructor and settable properties let System.Text.Json build it from configuration JSON. Under
 * the options in SerializationUtility, only properties are read and written, so public fields such
 * as Product, IV and IsDisabled keep their defaults after deserialization.
 */
using System;

namespace OptionsCalculatorLib
{
	public class Operation
	{
		public OperationCommand OperationCommand { get; set; }
		public OperationType OperationType { get; set; }
		public int Volume { get; set; }
		/// <summary>
		/// For Call and Put this is the strike, and for Spot the entry price; OperationCalculator
		/// subtracts it from or compares it with the spot price.
		/// </summary>
		public double StrikeOrPrice { get; set; }
		/// <summary>
		/// Per-unit premium; OperationCalculator caps the loss of a call or put at minus this
		/// value.
		/// </summary>
		public double Premium { get; set; }
		public DateOnly? ExpirationDate { get; set; }
		public DateOnly? SettledDate { get; set; }
		/// <summary>
		/// Starts as an empty string, so it is not null unless a caller assigns null.
		/// </summary>
		public string Product = string.Empty;

		public int ExpirationDays;
        public double IV;
        public double Spread;
        public bool IsDisabled;
		public int Ticket { get; set; }
		public double OpenPrice { get; set; }

		public Operation()
        {
        }

		public Operation(OperationCommand operationCommand, OperationType operationType, int volume, double strikeOrPrice, double premium)
		{
			OperationCommand = operationCommand;
			OperationType = operationType;
			Volume = volume;
			StrikeOrPrice = strikeOrPrice;
			Premium = premium;
		}

		public Operation(OperationCommand operationCommand, OperationType operationType, int volume, double strikeOrPrice, double premium, string product)
		{
			OperationCommand = operationCommand;
			OperationType = operationType;
			Volume = volume;
			StrikeOrPrice = strikeOrPrice;
			Premium = premium;
			Product = product;
		}

		public Operation(OperationCommand operationCommand, OperationType operationType , int volume, double strikeOrPrice, double premium, string product, DateOnly? expirationDate, DateOnly? settledDate, int ticket)
		{
			OperationCommand = operationCommand;
			OperationType = operationType;
			Volume = volume;
			StrikeOrPrice = strikeOrPrice;
			Premium = premium;
			Product = product;
			ExpirationDate = expirationDate;
			SettledDate = settledDate;
			Ticket = ticket;
		}

		/// <summary>
		/// Chains to the five-argument constructor, then sets OpenPrice and ExpirationDays; Product
		/// keeps its empty default.
		/// </summary>
		public Operation(OperationCommand operationCommand, OperationType operationType, int volume, double strikeOrPrice, double premium, double openPrice, int expirationDays) : this(operationCommand, operationType, volume, strikeOrPrice, premium)
		{
			OpenPrice = openPrice;
			ExpirationDays = expirationDays;
		}
    }
}
