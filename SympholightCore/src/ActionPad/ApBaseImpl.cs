/*
 * Wraps the action pad base implementation with a typed data object of type T, built once in the
 * constructor through T's parameterless constructor and never replaced afterwards.
 */
using System;
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Content.ActionPad.Controls;

namespace SympholightCore.ActionPad
{
   public class ApBaseImpl<T> : ApImpl
   {
      public ApBaseImpl( RuntimeContent owner, ContentObjectType type, Guid id, IActionPadHandler actionPadHandler, object designTimeObjectIdentificator )
         : base( owner, type, id, actionPadHandler, designTimeObjectIdentificator )
      {
         // Activator.CreateInstance<T> needs T to have a public parameterless constructor, or
         // construction throws.
         Data = Activator.CreateInstance<T>();
      }

      public T Data { get; }
   }
}
