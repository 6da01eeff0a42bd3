using System.Collections.Generic;
using DalraDor;
using DalraDor.Script;
using UnityEngine;

namespace DalraDor.Module.FeScript
{
	/// <summary>
	/// if else ブロック状態テーブル
	/// </summary>
	/// <remarks>
	/// FeScript 側で if else ブロックを管理すると
	/// Normal の If/ElseIf 文の処理とかぶるので別クラスにした
	/// </remarks>
	internal class FeScriptIfElseStateManager
	{
		/// <summary>
		/// Lines are tokenized on spaces and tabs with empty entries dropped, so a blank or
		/// whitespace-only line yields zero tokens and is skipped.
		/// </summary>
		private static char[]	SplitChar = { ' ', '\t' };

		//-----------------------------------
		// テーブル
		// label -> line -> next
		private Dictionary<string, Dictionary<int, int>> IfElseState = new Dictionary<string, Dictionary<int, int>>();

		//-----------------------------------
		// 参照しているスクリプト
		private LabelBlocks	labelBlocks;

		/// <summary>
		/// The whole jump table is built once here, so edits to the script after construction are
		/// not reflected.
		/// </summary>
		public FeScriptIfElseStateManager( LabelBlocks block )
		{
			this.labelBlocks = block;

			this.CheckStatement();
		}

		/// <summary>
		/// Returns -1 when the label is unknown or has no entry for the line.
		/// </summary>
		public int GetNext( string label, int line )
		{
			int next = -1;
			if ( this.IfElseState.ContainsKey( label ) && !this.IfElseState[ label ].TryGetValue( line, out next ) ) {
				next = -1;
			}
			return next;
		}

		/// <summary>
		/// Walking every label moves the shared cursor, so the current position is exported first
		/// and restored after the scan.
		/// </summary>
		void CheckStatement()
		{
			// オリジナルデータを退避
			LabelBlocks.CurrentStock	stock = this.labelBlocks.ExportCurrent();

			// すべてのラベルをチェック
			foreach( string label in this.labelBlocks.EnumerateLabels() ) {
				this.labelBlocks.SetLabel( label );

				// if else の部分を検出してリストを作る
				Dictionary<int, int> tmpIf = new Dictionary<int, int>();
				// Add throws on a duplicate label, so each label must be enumerated only once.
				this.IfElseState.Add( label, tmpIf );
				this.ProcessIf( 0, 0, tmpIf );
			}

			// オリジナルデータに戻す
			labelBlocks.ImportCurrent( stock );
		}

		/// <summary>
		/// if else block State 作成用再帰処理
		/// </summary>
		/// <remarks>
		/// flags はこのメソッドが内部から再帰されなければ Dictionary が得られる
		/// </remarks>
		int ProcessIf( int start, int current, Dictionary<int, int> labelState )
		{
			// Recursion resumes from the index it returns, so an inner block's endif is not
			// rescanned by the outer loop.
			for( ; current < this.labelBlocks.TextCount; current++ ) {
				string[] buff = this.labelBlocks.GetLine( current ).Split( SplitChar, System.StringSplitOptions.RemoveEmptyEntries );

				if( buff == null || buff.Length == 0 ) {
					continue;
				}
				if( buff[0] == "if" ) {
					// Three or more tokens means a one-line if such as "if cond cmd"; it maps to
					// the next line and opens no block.
					if( buff.Length >= 3 ) {
						// if シングルコマンド
						labelState.Add( current, current + 1 );
					} else {
						// if ブロック
						current = this.ProcessIf( current, current + 1, labelState );
					}
				} else if( buff[0] == "else" ) {
					// "else cmd" on one line (after a one-line if) skips only its own line; the scan goes on.
					if( buff.Length >= 2 ) {
						// else シングルコマンド
						labelState.Add( current, current + 1 );
						continue;
					}
					// handling of lost description of endif
					// labelに endifが足りないと enexif が機能しないので、代替処置を入れた
					labelState.Add( start , current );
					current = this.ProcessIf( current, current + 1, labelState );
					break;
				} else if( buff[0] == "endif" ) {
					// A start already in the table means an else chain recorded it, so a second
					// endif for the same start is reported rather than added twice.
					if( labelState.ContainsKey( start ) ) {
						// 開始行数が複数入ってる -> 欠けた endif
						Debug.LogError( string.Format( "不正な endif があるようです : {0} : {1}", this.labelBlocks.CurrentBlockName, this.labelBlocks.TextCount ) );
					} else {
						labelState.Add( start, current );
					}
					break;
				}
			}
			return current;
		}
	}
}
