/*
 * Produces button content objects for the action pad from one shared factory instance. GetInstance
 * builds that instance on its first call, and later calls return it and ignore the arguments they
 * pass. Each button it creates receives the handler and show file manager captured on that first
 * call.
 */
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.Utils;
using System;
using Torverex.Content.ActionPad.Controls;

namespace SympholightCore.ActionPad
{
   internal class ApButtonFactory : ContentObjectFactory
   {
      private static ApButtonFactory _instance;

      private readonly IActionPadHandler _actionPadHandler;
      private readonly IShowFileManager _showFileManager;

      public ApButtonFactory( IActionPadHandler actionPadHandler, IShowFileManager showFileManager )
         : base ( ApButton.Type )
      {
         _actionPadHandler = actionPadHandler;
         _showFileManager = showFileManager;
      }

      public static ApButtonFactory GetInstance( IActionPadHandler actionPadHandler, IShowFileManager showFileManager )
      {
         if ( _instance != null ) return _instance;

         _instance = new ApButtonFactory( actionPadHandler, showFileManager );

         return _instance;
      }

      public override RuntimeContentObject CreateInstance( RuntimeContent owner, Guid id, object designTimeObjectIdentificator )
      {
         // The owner, id and design-time identificator come from the caller, while the handler and
         // show file manager are shared by every button this factory makes.
         return new ApButtonImpl( owner, ManufacturedType, id, _actionPadHandler, _showFileManager, designTimeObjectIdentificator );
      }
   }
}
