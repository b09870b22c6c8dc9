/*
 * Wraps one undoable action as a pair of delegates with their argument arrays, plus child commands
 * that run along with it. Do and Undo hand each other their arguments: each delegate's return
 * value becomes the input of the opposite call, so each call consumes what the previous opposite
 * call returned, starting with Do.
 */
using System.Collections.Generic;

namespace ZENTEFEN.Database
{
	class Command
	{
		public delegate object[] GeneralCommand(params object[] args);

		GeneralCommand _doCommand;

		GeneralCommand _undoCommand;

		object[] _doArguments;

		object[] _undoArguments;

		string _name;

		Entities _entity;

		public List<Command> additionalCommands = new List<Command>();

		public Command(Entities entity)
		{
			_entity = entity;
		}

		public GeneralCommand doCommand
		{
			get
			{
				return _doCommand;
			}

			set
			{
				_doCommand = value;
			}
		}

		public GeneralCommand undoCommand
		{
			get
			{
				return _undoCommand;
			}

			set
			{
				_undoCommand = value;
			}
		}

		public object[] doArguments
		{
			get
			{
				return _doArguments;
			}

			set
			{
				_doArguments = value;
			}
		}

		public object[] undoArguments
		{
			get
			{
				return _undoArguments;
			}

			set
			{
				_undoArguments = value;
			}
		}

		public string name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		public void Do()
		{
			_undoArguments = _doCommand(_doArguments);

			foreach (Command c in additionalCommands) c.Do();
		}

		public void Undo()
		{
			// Children are undone last to first and before this command's own undo, the reverse of
			// the order in Do.
			for (int i = additionalCommands.Count - 1; i >= 0; i--)
			{
				Command c = additionalCommands[i];
				c.Undo();
			}
			_doArguments = _undoCommand(_undoArguments);
		}

		#region Public members

		public Entities Entity
		{
			get
			{
				return _entity;
			}

			set
			{
				_entity = value;
			}
		}

		#endregion
	}
}
