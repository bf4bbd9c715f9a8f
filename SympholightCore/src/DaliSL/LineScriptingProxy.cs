/*
 * Immutable ILine carrying only an id and identifier, both fixed at construction, with no other
 * line state.
 */
using Torverex.Contracts.Dali;
using System;

namespace SympholightCore.DaliSL
{
    class LineScriptingProxy : ILine
    {
        public LineScriptingProxy(Guid id, string identifier)
        {
            Id = id;
            Identifier = identifier;
        }

        public Guid Id { get; }
        public string Identifier { get; }
    }
}
