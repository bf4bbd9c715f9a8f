/*
 * Binds a workflow block to an image content object. Values from the block's image and visibility
 * inputs, which can come from ports or properties, are pushed into the content object. The content
 * object's visibility and image path are mirrored back out through output ports. Image names are
 * looked up in the media manager's items, and a name that is not found is reported through
 * _notifier. The constructor subscribes to RuntimeContent.PropertyChanged and OnDestroy
 * unsubscribes, so content-side changes reach the outputs in between. Inputs are applied at
 * several points: when ports or properties are created, when connections form, when the block
 * runs, and when the content object is replaced.
 */
using System;
using System.Collections.Generic;

using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Content;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

using MediaManager = Torverex.Content.MediaLibrary.MediaManager;

namespace SympholightCore.Workflow.Blocks.ActionPad.Engine
{
    /// <summary>
    /// Outputs are always written with SetValueFromOwner(this, ...), and the content object is
    /// always reached through RuntimeContentObject, which may be null at any of these points and is
    /// checked before use.
    /// </summary>
    internal sealed class ApImageRuntimeBlock : ContentBasedRuntimeBlock<ApImageImpl>
    {
        /// <summary>
        /// Searched by GetMediaLibraryImageItem, which asks it for the full item list on every
        /// lookup rather than keeping a copy.
        /// </summary>
        private readonly MediaManager _mediaManager;



        public ApImageRuntimeBlock(RuntimeWorkflowModel            owner,
                                   INotifyInitialized              notifyInitialized,
                                   RuntimeContent                  runtimeContent,
                                   Guid                            blockId,
                                   object                          designTimeBlockIdentifier,
                                   string                          targetId,
                                   WorkflowScheduleModes           scheduleMode,
                                   Guid                            scheduleInstance,
                                   MediaManager mediaManager) :
            base(owner,
                 notifyInitialized,
                 ApImageBlock.Type,
                 runtimeContent, 
                 blockId,
                 designTimeBlockIdentifier,
                 scheduleMode,
                 scheduleInstance,
                 targetId)
        {
            _mediaManager = mediaManager;

            // IsVisibleOut starts as true before any property, port or content value is known, and
            // later steps overwrite it with real values.
            var isVisibleOut = GetPort(ApImageBlock.IsVisibleOut);
            if (isVisibleOut != null)
            {
                isVisibleOut.SetValueFromOwner(this, true);
            }

            // Must be paired with the removal in OnDestroy, otherwise RuntimeContent keeps calling
            // into a destroyed block.
            RuntimeContent.PropertyChanged                += HandleRuntimeContentPropertyChanged;
        }


        protected override void OnDestroy()
        {
            // RuntimeContent may already be null by destruction, so the handler is only removed
            // when it still exists.
            if (RuntimeContent != null)
            {
                RuntimeContent.PropertyChanged               -= HandleRuntimeContentPropertyChanged;
            }

            base.OnDestroy();
        }


        protected override void OnPropertyCreated(RuntimeBlockProperty property)
        {
            base.OnPropertyCreated(property);

            // When visibility is configured as a property rather than a port, its value seeds
            // IsVisibleOut at once. The cast assumes the property is typed bool and throws
            // otherwise.
            if (property.Descriptor.Identifier == ApImageBlock.VisibleIn.PropertyDescriptor.Identifier)
            {
                var visibleProperty = (RuntimeBlockProperty<bool>)property;

                var isVisibleOut = GetPort(ApImageBlock.IsVisibleOut);
                
                if (isVisibleOut != null)
                {
                    isVisibleOut.SetValueFromOwner(this, visibleProperty.Value);
                } 
            }
        }


        protected override void OnPortCreated(RuntimePort port)
        {
            base.OnPortCreated(port);
            // Inputs pass straight through as initial outputs: VisibleIn is copied to
            // IsVisibleOut, and ImageIn is copied to ImageOut.
            if (port.PortDescriptor == ApImageBlock.VisibleIn.PortDescriptor)
            {
                var visiblePort = port as RuntimeDataPort;
                if (visiblePort != null)
                {
                    var isVisibleOut = GetPort(ApImageBlock.IsVisibleOut);
                    
                    if (isVisibleOut != null)
                    {
                        isVisibleOut.SetValueFromOwner(this, visiblePort.CurrentValue);
                    }
                }
            }
            else if (port.PortDescriptor == ApImageBlock.ImageIn.PortDescriptor)
            {
                var imagePort = port as RuntimeDataPort;
                if (imagePort != null)
                {
                    var imageOut = GetPort(ApImageBlock.ImageOut);

                    if (imageOut != null)
                    {
                        imageOut.SetValueFromOwner(this, imagePort.CurrentValue);
                    }
                }
            }
        }


        protected override void OnInitialized()
        {
            base.OnInitialized();

            var isVisibleOut = GetPort(ApImageBlock.IsVisibleOut);
            // The content object's visible property wins when both the object and the property
            // exist. Otherwise IsVisibleOut is set to its own current value, which leaves it
            // unchanged.
            var isVisibleProperty = RuntimeContentObject?.GetProperty(ApRect.PropertyVisible);
            if (isVisibleOut != null)
            {
                isVisibleOut.SetValueFromOwner(this, isVisibleProperty != null ? isVisibleProperty.Value : isVisibleOut.CurrentValue);
            }

            var imagePath = GetPort(ApImageBlock.ImageOut);

            if (imagePath != null)
            {
                // ImageOut is reset to an empty string, discarding any value copied in earlier. A
                // real path arrives later through HandleRuntimeContentPropertyChanged, RunInternal
                // or OnContentObjectChanged.
                imagePath.SetValueFromOwner(this, "");
            }
        }


        /// <summary>
        /// Dispatches on initiatorDescriptor and returns the result of reading the triggering
        /// input. When there is no content object, initiator or descriptor, nothing happens and
        /// true is returned. A non-null waitingForBlocks means upstream values are not ready, and
        /// the content object is left as it is.
        /// </summary>
        protected override bool RunInternal(object                     initiator,
                                            object                     initiatorDescriptor,
                                            RuntimePort                remoteInitiator,
                                            out List<RuntimeBlock>     waitingForBlocks,
                                            ref bool                   blockRequestedReschedule)
        {
            waitingForBlocks = null;
            var ret = true;
            if (RuntimeContentObject != null && initiator != null && initiatorDescriptor != null)
            {
                if (initiatorDescriptor == ApImageBlock.ImageIn.PortDescriptor)
                {
                    var port = (RuntimeDataPort<string>)GetPort(ApImageBlock.ImageIn.PortDescriptor);
                    string imageName;
                    // Only a successful read with nothing to wait for is applied. If the name is
                    // not found, the error is reported and SetImage is then called with null.
                    ret = port.GetValue(port, out imageName, out waitingForBlocks);
                    if (ret && waitingForBlocks == null)
                    {
                        var imageItem = GetMediaLibraryImageItem(imageName);
                        if (imageItem == null)
                        {
                            _notifier.Error("The image (" + imageName + ") selected for {" + DisplayName + " Workflow Block} was not found in the Media Library");
                        }
                        RuntimeContentObject.SetImage(imageItem);
                    }
                }
                else if (initiatorDescriptor == ApImageBlock.VisibleIn.PortDescriptor)
                {
                    var port = (RuntimeDataPort<bool>)GetPort(ApImageBlock.VisibleIn.PortDescriptor);
                    bool visible;
                    ret = port.GetValue(port, out visible, out waitingForBlocks);
                    if (ret && waitingForBlocks == null)
                    {
                        RuntimeContentObject.SetVisible(visible);
                    }
                    // While rescheduling, IsVisibleOut takes the port's current value even when
                    // the read above had to wait.
                    if (_isRescheduling)
                    {
                        var isVisibleOut = GetPort(ApImageBlock.IsVisibleOut);
                        isVisibleOut?.SetValueFromOwner(this, port.CurrentValue);
                    }
                }
                else
                {
                    // Any other initiator is treated as a DataPortDescriptor, and the cast throws
                    // for other descriptor types. Output initiators refresh from the content
                    // object only while _isRescheduling is set.
                    var dataPortDescriptor = (DataPortDescriptor)initiatorDescriptor;
                    if (dataPortDescriptor.Identifier == ApImageBlock.IsVisibleOut.Identifier && _isRescheduling)
                    {
                        var isVisibleOut = GetPort(ApImageBlock.IsVisibleOut);
                        isVisibleOut?.SetValueFromOwner(this, RuntimeContentObject.Data.IsVisible);
                    }
                    else if (dataPortDescriptor.Identifier == ApImageBlock.ImageOut.Identifier)
                    {
                        if (_isRescheduling)
                        {
                            var imageOut = (RuntimeDataPort<string>)GetPort(ApImageBlock.ImageOut.Identifier);
                            // A missing path property yields null through the null-conditional
                            // operators.
                            imageOut?.SetValueFromOwner(this, RuntimeContentObject.GetProperty(ApImage.PropertyPath)?.Value);
                        }   
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Connecting to ImageIn or VisibleIn applies the current value to the content object right
        /// away, preferring a property over a port. Here a missing image only reports an error and
        /// leaves the content's image untouched.
        /// </summary>
        protected override void OnPortConnected(WorkflowConnection<RuntimePort> connection)
        {
            base.OnPortConnected(connection);

            var imageContent = RuntimeContentObject;
            if (imageContent != null)
            {
                if (connection.InPort.PortDescriptor == ApImageBlock.ImageIn.PortDescriptor)
                {
                    var imageName = GetCurrentImageDisplayName();
                    var imageItem = GetMediaLibraryImageItem(imageName);
                    if (imageItem == null)
                    {
                        _notifier.Error("The image (" + imageName + ") selected for {" + DisplayName + " Workflow Block} was not found in the Media Library");
                    }
                    else
                    {
                        imageContent.SetImage(imageItem);
                    }
                }
                else if (connection.InPort.PortDescriptor == ApImageBlock.VisibleIn.PortDescriptor)
                {
                    var visible = GetCurrentVisible();
                    imageContent.SetVisible(visible);
                }
            }
        }


        /// <summary>
        /// Property edits are applied immediately. A name that is not found passes null to SetImage
        /// without any error being reported.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (RuntimeContentObject != null)
            {
                if (property.Descriptor.Identifier == ApImageBlock.ImageIn.PropertyDescriptor.Identifier)
                {
                    var imageProperty = property as RuntimeBlockProperty<string>;
                    if (imageProperty != null)
                    {
                        var imageItem = GetMediaLibraryImageItem(imageProperty.Value);
                        RuntimeContentObject.SetImage(imageItem);
                    }
                }
                else if (property.Descriptor.Identifier == ApImageBlock.VisibleIn.PropertyDescriptor.Identifier)
                {
                    var visibleProperty = property as RuntimeBlockProperty<bool>;
                    if (visibleProperty != null)
                    {
                        RuntimeContentObject.SetVisible(visibleProperty.Value);
                    }
                }
            }
        }


        /// <summary>
        /// Reapplies all inputs to the new content object in this order: ImageIn connections,
        /// ImageIn property, VisibleIn connections, VisibleIn property. Because later steps
        /// override earlier ones, a configured property beats a connected port.
        /// </summary>
        protected override void OnContentObjectChanged(ApImageImpl oldObject, ApImageImpl newObject)
        {
            base.OnContentObjectChanged(oldObject, newObject);

            if (newObject != null)
            {
                var imageIn = (RuntimeDataPort<string>)GetPort(ApImageBlock.ImageIn.PortDescriptor);
                if (imageIn != null)
                {
                    // isImageSet stays true until some connection yields a found image. The first
                    // such connection wins and ends the loop, and each unresolved connection
                    // before it reports an error.
                    var isImageSet = true;
                    for (var i = 0; i < imageIn.Connections.Count; i++)
                    {
                        var connection = imageIn.Connections[i];
                        var port = connection.OutPort as RuntimeDataPort<string>;
                        if (port != null)
                        {
                            var imageName = port.CurrentValue;
                            var imageItem = GetMediaLibraryImageItem(imageName);
                            if (imageItem == null)
                            {
                                _notifier.Error("The image (" + imageName + ") selected for {" + DisplayName + " Workflow Block} was not found in the Media Library");
                            }
                            else
                            {
                                newObject.SetImage(imageItem);
                                isImageSet = false;
                                break;
                            }
                        }
                    }

                    // When no connection supplied a found image, ImageOut is refreshed from
                    // RuntimeContentObject's path property, or null if that property is absent.
                    if (isImageSet)
                    {
                        var imageOut = GetPort(ApImageBlock.ImageOut);
                        imageOut?.SetValueFromOwner(this, RuntimeContentObject.GetProperty(ApImage.PropertyPath)?.Value);
                    }
                }

                var imagePath = (RuntimeBlockProperty<string>)GetProperty(ApImageBlock.ImageIn.PropertyDescriptor);
                if (imagePath != null)
                {
                    var imageItem = GetMediaLibraryImageItem(imagePath.Value);
                    if (imageItem == null)
                    {
                        _notifier.Error("The image (" + imagePath.Value + ") selected for {" + DisplayName + " Workflow Block} was not found in the Media Library");
                    }
                    // SetImage runs even when the lookup failed, so the property's result,
                    // possibly null, replaces any image set from a connection above.
                    newObject.SetImage(imageItem);
                }

                var visibleIn = (RuntimeDataPort<bool>)GetPort(ApImageBlock.VisibleIn.PortDescriptor);
                if (visibleIn != null)
                {
                    var isVisibleSet = true;
                    // Unlike the image loop there is no break, so every bool connection calls
                    // SetVisible and the last one decides. For example, connections holding true
                    // then false leave the object hidden.
                    for (var i = 0; i < visibleIn.Connections.Count; i++)
                    {
                        var connection = visibleIn.Connections[i];
                        var port = connection.OutPort as RuntimeDataPort<bool>;
                        if (port != null)
                        {
                            var visible = port.CurrentValue;
                            newObject.SetVisible(visible);
                            isVisibleSet = false;
                        }
                    }

                    // With no bool connection, IsVisibleOut mirrors the new object's
                    // Data.IsVisible.
                    if (isVisibleSet)
                    {
                        var isVisibleOut =  GetPort(ApImageBlock.IsVisibleOut);
                        isVisibleOut?.SetValueFromOwner(this, newObject.Data.IsVisible);
                    }
                }

                var visibleProperty = (RuntimeBlockProperty<bool>)GetProperty(ApImageBlock.VisibleIn.PropertyDescriptor);
                if (visibleProperty != null)
                {
                    newObject.SetVisible(visibleProperty.Value);
                }
            }
        }


        /// <summary>
        /// Takes the value from the ImageIn property when it exists, otherwise from the ImageIn
        /// port, and returns "" when neither exists.
        /// </summary>
        private string GetCurrentImageDisplayName()
        {
            var imageName = "";
            var imageProperty = GetProperty(ApImageBlock.ImageIn.PropertyDescriptor) as RuntimeBlockProperty<string>;
            if (imageProperty != null)
            {
                imageName = imageProperty.Value;
            }
            else
            {
                var imageIn = (RuntimeDataPort<string>)GetPort(ApImageBlock.ImageIn.PortDescriptor);
                if (imageIn != null)
                {
                    imageName = imageIn.CurrentValue;
                }
            }

            return imageName;
        }


        /// <summary>
        /// Same order as GetCurrentImageDisplayName: the VisibleIn property, then the port, and
        /// true when neither exists.
        /// </summary>
        private bool GetCurrentVisible()
        {
            var visible = true;
            var visibleProperty = GetProperty(ApImageBlock.VisibleIn.PropertyDescriptor) as RuntimeBlockProperty<bool>;
            if (visibleProperty != null)
            {
                visible = visibleProperty.Value;
            }
            else
            {
                var visibleIn = (RuntimeDataPort<bool>)GetPort(ApImageBlock.VisibleIn.PortDescriptor);
                if (visibleIn != null)
                {
                    visible = visibleIn.CurrentValue;
                }
            }

            return visible;
        }


        /// <summary>
        /// Linear scan that returns the first item whose DisplayName matches ignoring case, so
        /// "Logo.PNG" finds "logo.png", and returns null on no match. The typed foreach casts each
        /// item and throws if any item is not IMediaLibraryImageItemInternal.
        /// </summary>
        private IMediaLibraryImageItemInternal GetMediaLibraryImageItem(string displayName)
        {
            IMediaLibraryImageItemInternal imageItem = null;
            var mediaItems = _mediaManager.GetMediaItems();
            foreach (IMediaLibraryImageItemInternal mediaItem in mediaItems)
            {
                if (string.Compare(mediaItem.DisplayName, displayName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    imageItem = mediaItem;
                    break;
                }
            }

            return imageItem;
        }


        private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> valueEventArgs)
        {
            var content = RuntimeContentObject;
            // Events from objects other than the current content object are ignored. A change to
            // the visible property feeds IsVisibleOut, and a change to the path property feeds
            // ImageOut.
            if (content != null && content == valueEventArgs.Value.OwnerObject)
            {
                if (valueEventArgs.Value.Description == ApRect.PropertyVisible)
                {
                    var isVisibleOut = GetPort(ApImageBlock.IsVisibleOut);
                    if (isVisibleOut != null)
                    {
                        var prop = valueEventArgs.Value;
                        isVisibleOut.SetValueFromOwner(this, prop.Value);
                    }
                }
                else if (valueEventArgs.Value.Description == ApImage.PropertyPath)
                {
                    var imageOut = GetPort(ApImageBlock.ImageOut);
                    if (imageOut != null)
                    {
                        var prop = valueEventArgs.Value;
                        imageOut.SetValueFromOwner(this, prop.Value);
                    }
                }
            }
        }
    }
}
