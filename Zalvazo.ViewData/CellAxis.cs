/*
 * Draws, hit-tests and edits one grid cell for an axis control, laid out according to the
 * control's role: bands, directional, mouse X, mouse Y, or none. Most members first resolve the
 * effective control as CellControl.RoleProgramming, or CellControl when that is null, and branch
 * on its RoleType. HitTest maps the cursor to a CellRegion token. Clicked and HotTrack later
 * receive that token and decode it. So the rectangle helpers (UpRectangle, BandsRectangle,
 * MouseSliderRectangle and the others) must give the same geometry to painting, hit-testing and
 * click handling. Menu callbacks change CellControl.RoleType or its child nodes, then report the
 * change through Notifications and invalidate Parent.
 */
namespace Zalvazo.ViewData {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    
    using BraveRia.Schema.SD;

    using TorvavoEdit;

    using Zalvazo.Menu;
    using NorvaDor;
	using TorvavoPaint;

    /// <summary>
    /// Cell for axis controls. Its height in grid units depends on the current role, and it holds
    /// the last active band so that repeated live repaints can be skipped.
    /// </summary>
    public sealed class CellAxis : CellBase {
		/// <summary>
		/// Band that DrawBands last found active for the live axis value. It is compared on the
		/// next call so a bands-only repaint can be skipped when the active band has not changed.
		/// </summary>
		BraveRia.Schema.SD.Band bLastBand;
        #region Constructor/Destructor

        /// <summary>
        /// Creates each menu handler delegate once and keeps it in a field, so DisplayAxisMenu and
        /// Clicked attach the same instances every time a menu is built.
        /// </summary>
        public CellAxis() {
            m_mouseX = new EventHandler(MouseX_Click);
            m_mouseY = new EventHandler(MouseY_Click);
            m_bandsClicked = new EventHandler(Bands_Click);
            m_directionalClick = new EventHandler(Directional_Click);
            m_editBandsClicked = new EventHandler(EditBands_Click);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Header brush used for the cell background, the side strips and the sliders' backdrop.
        /// </summary>
        protected override System.Drawing.Brush CellBackground { get { return TorvavoPaint.UIColors.CellHeader; } }
        #endregion

        #region Public Methods
        /// <summary>
        /// Repaints for highlighting. The first call while Highlighted is false sets the flag and
        /// paints the whole cell. Later calls only redraw the bands area, with JustBands true, and
        /// only when the effective role is Bands.
        /// </summary>
        public override void PaintHighlighted(System.Drawing.Graphics graphics, System.Drawing.Rectangle rectangle) {
            base.PaintHighlighted(graphics, rectangle);
			// Because Highlighted is set before Paint runs, the full paint already draws the
			// highlight, and DrawBands can use its live-value branch.
			if(Highlighted == false)
			{
				Highlighted = true;
	            Paint(graphics, rectangle);
				return;
			}
            // Effective control: the programming target when one exists, otherwise the cell's own
            // control. The same resolution recurs throughout the file.
            ControlProgrammable programmable = CellControl.RoleProgramming;
            if (programmable == null) programmable = CellControl;
            if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands == programmable.RoleType) {
                DrawBands(graphics, rectangle, programmable, false, true);
            }
        }
        /// <summary>
        /// Rows the cell occupies: the larger of its own need (NCellUnitsHigh2) and the height the
        /// registered grid asks for at this Index. For example, a directional cell needs 3 rows,
        /// but it gets 4 if the grid reports 4 for this axis, so that sibling cells line up.
        /// </summary>
        public override int NCellUnitsHigh {
            get {
                int result = NCellUnitsHigh2;

                // m_grid is only set through SetExternalHeightReference. Without it, the role
                // alone decides the height.
                if (m_grid != null) {
                    int external = m_grid.AxisNCellUnitsHigh(Index);
                    if (external > result)
                        result = external;
                }
                return result;
            }
        }
        /// <summary>
        /// Row count needed by the role alone: 4 for Bands, 3 for Directional (header plus Up and
        /// Down rows), 1 for every other role.
        /// </summary>
        public int NCellUnitsHigh2 {
            get {
                int result = 1;

                ControlProgrammable programmable = CellControl.RoleProgramming;
                if (programmable == null) {
                    programmable = CellControl;
                }
                if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands == programmable.RoleType) {
                    result = 4;
                } else if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Directional == programmable.RoleType) {
                    result = 3;
                }
                return result;
            }
        }

        /// <summary>
        /// Full paint of the cell. It draws the header first, then the role-specific body, then the
        /// highlight and the fallback icon on top, so later steps overdraw earlier ones.
        /// </summary>
        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton) {
            // The base is always told the cell is not hot. Hot-state drawing for this cell is done
            // in HotTrack.
            base.PaintHot(graphics, rectangle, false, false);
            // Stretches the rectangle to the cell's full height minus one pixel, so the body
            // covers every row the role needs.
            rectangle.Height = Height - 1;

            ControlProgrammable assignmentControl = CellControl.RoleProgramming;
            // Token 0 (CellRegion.All) with hot false, so the header slider is drawn in its
            // normal, not-hot state.
            DrawHeader(graphics, HeaderRectangle(rectangle), 0, false);

            if (assignmentControl == null) {
                assignmentControl = CellControl;
            }
            switch (assignmentControl.RoleType) {
                case BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands:
                    DrawBands(graphics, rectangle, assignmentControl, false);
                    break;

                case BraveRia.Schema.SD.PersistRole.EnumRoleType.Directional:
                    DrawDirections(graphics, rectangle, assignmentControl, 0, false);
                    break;
            }
			// Bands draw their own highlight inside DrawBands, so only other roles are highlighted
			// here.
			if(BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands != assignmentControl.RoleType &&
					Highlighted)
			{
				HighlightRectangle(graphics, rectangle);
			}
			// The check uses CellControl's own role, not the effective control's, because the
			// fallback state belongs to the cell itself.
			if(ShouldDrawFallbackIcon(CellControl.RoleType))
			{
                DrawFallbackIcon(graphics, rectangle);
			}
        }

        /// <summary>
        /// Tests regions from the most specific to the least. The first HitTestRectangle call that
        /// returns true ends the search, so overlapping regions must stay in this order. The whole
        /// cell, with token All, is the final catch.
        /// </summary>
        public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells) {
            ControlProgrammable assignmentControl = CellControl.RoleProgramming;

            BandData = null; // Make sure it gets null if nothing is found.
	
            if (assignmentControl == null) {
                assignmentControl = CellControl;
            }

			// The header menu button is tested before any role region, so it wins wherever the
			// regions overlap.
			if(hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle),
					this,
					rectangle,
					(int)CellRegion.MenuButton,
					Cursors.Arrow))
			{
				return true;
			}

            switch (assignmentControl.RoleType) {
                case BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse:
                case BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse2:
					// Mouse roles expose only the sensitivity slider. A hand cursor is shown
					// unless the cell is in the NoRole state.
					if(hitTestCells.HitTestRectangle(MouseSliderRectangle(rectangle),
							this,
							rectangle,
							(int)CellRegion.Name,
							CellControl.RoleType == PersistRole.EnumRoleType.NoRole ? Cursors.Arrow : Cursors.Hand))
					{
						return true;
					}
                    break;

                case BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands: {
						Bands bands = CellControl.FindChild(Bands.StaticTag) as Bands;
						ControlAxis axisControl = assignmentControl as ControlAxis;
						int token = ((int)CellRegion.Data);

						// Stores the band under the cursor's Y. It stays null when no band
						// matches, because of the reset above.
						BandData = TorvavoEdit.BandedEditor.BandFromY(
								BandsRectangle(rectangle), 
								bands, 
								hitTestCells.CursorPosition.Y,
								axisControl.Orientation);
						if(BandData != null && BandData.Command != Guid.Empty)
						{
							foreach(Band search in bands)
							{
								if(search == BandData)
								{
									token = ((int)CellRegion.Data);
									break;
								}
							}
						}

						// The whole band area reports the Data token. Clicked then uses the Y
						// position to work out which band was hit.
						if(hitTestCells.HitTestRectangle(
								BandsRectangle(rectangle),
								this,
								rectangle,
								token,
								CellControl.RoleType == PersistRole.EnumRoleType.NoRole ? Cursors.Arrow : Cursors.Hand))
						{
							return true;
						}

						// The edit-bands button is only a hit target when it is actually painted,
						// which happens only when no fallback icon is shown.
						if(!ShouldDrawFallbackIcon(CellControl.RoleType) &&
								hitTestCells.HitTestRectangle(
								EditBandsButtonRectangle(rectangle), 
								this, 
								rectangle,
								(int)CellRegion.EditBandsButton,
								Cursors.Hand))
						{
							return true;
						}

					} break;

                // For directional rows, each row's menu button is tested before its description,
                // and the description before the whole row. The row then acts as the data target
                // for anything left over.
                case BraveRia.Schema.SD.PersistRole.EnumRoleType.Directional:
					if(hitTestCells.HitTestRectangle(
							MenuButtonRectangle(UpRectangle(rectangle)), 
							this, 
							rectangle,
							(int)CellRegion.UpMenuButton,
							Cursors.Arrow))
					{
						return true;
					}
					if(hitTestCells.HitTestRectangle(
							AssignmentDescriptionRectangle(UpRectangle(rectangle)), 
							this, 
							rectangle,
							(int)CellRegion.UpName,
							Cursors.IBeam))
					{
						return true;
					}

					// The header data area carries the directional sensitivity slider. It is
					// tested between the Up row's regions and the Up row as a whole.
					if(hitTestCells.HitTestRectangle(
								AssignmentDataRectangle(rectangle), 
								this, 
								rectangle,
								(int)CellRegion.Name,
								CellControl.RoleType == PersistRole.EnumRoleType.NoRole ? Cursors.Arrow : Cursors.Hand))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(UpRectangle(rectangle), 
							this, 
							rectangle,
							(int)CellRegion.UpData,
							Cursors.Hand))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(
							MenuButtonRectangle(DownRectangle(rectangle)), 
							this, 
							rectangle,
							(int)CellRegion.DownMenuButton,
							Cursors.Arrow))
					{
						return true;
					}
					if(hitTestCells.HitTestRectangle(
							AssignmentDescriptionRectangle(DownRectangle(rectangle)), 
							this, 
							rectangle,
							(int)CellRegion.DownName,
							Cursors.IBeam))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(DownRectangle(rectangle), 
							this, 
							rectangle,
							(int)CellRegion.DownData,
							Cursors.Hand))
					{
						return true;
					}
                    break;
            }

			// Anything not caught above still belongs to this cell, under the All token with an
			// arrow cursor.
			return hitTestCells.HitTestRectangle(rectangle, this, rectangle, (int)CellRegion.All, Cursors.Arrow);
        }

        /// <summary>
        /// Handles a click on the region token that HitTest produced. The right button opens
        /// context menus. The left button opens the matching editor, slider or menu. After the
        /// switch, a click on bands data starts editing the band under the cursor.
        /// </summary>
        public override void Clicked(int positionX, int positionY, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token) {
            // Stored so that the menu callbacks invoked later can invalidate the control and add
            // editors to it.
            Parent = parent;

            CellRegion region = (CellRegion)token;
            // Right-clicking a band opens the band menu as well as whatever the region switch
            // showed. Any other button then returns without running the left-click handling.
            if (e.Button == MouseButtons.Right) {
                switch (region) {
                    case CellRegion.All:
                    case CellRegion.MenuButton:
                        DisplayAxisMenu(parent, positionX, positionY, cellRectangle);
                        break;

                    case CellRegion.UpMenuButton:
                    case CellRegion.UpName:
                    case CellRegion.UpData:
                        DisplayDirectionMenu(parent, e.X, e.Y, UpRectangle(cellRectangle), true);
                        break;

                    case CellRegion.DownMenuButton:
                    case CellRegion.DownName:
                    case CellRegion.DownData:
                        DisplayDirectionMenu(parent, e.X, e.Y, DownRectangle(cellRectangle), false);
                        break;
                }
                // Data is not handled in the region switch above, so a right-click on a band only
                // reaches DisplayBandMenu through this check.
                if ((int)CellRegion.Data == token) {
                    DisplayBandMenu(parent, positionX, positionY, hitRectangle);
                }
                return;
            } else if (e.Button != MouseButtons.Left) return;
            
            // Left-click handling. Regions not listed here, such as All, do nothing beyond the
            // bands check that follows.
            switch (region) {
                case CellRegion.MenuButton:
                    DisplayAxisMenu(parent, positionX, positionY, cellRectangle);
                    break;

                // In the NoRole state the slider cannot be edited, so the click is ignored.
                case CellRegion.Name: {
                        if (CellControl.RoleType == PersistRole.EnumRoleType.NoRole) {
                            return;
                        }
                        Rectangle sliderRectangle = MouseSliderRectangle(cellRectangle);
                        // The click must land inside the slider itself, not just in the header
                        // data area that carries the Name token.
                        if (sliderRectangle.Contains(e.X, e.Y)) {
                            ControlProgrammable assignmentControl = CellControl.RoleProgramming;
                            if (assignmentControl == null) {
                                assignmentControl = CellControl;
                            }
                            if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse == assignmentControl.RoleType ||
                                    BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse2 == assignmentControl.RoleType)
                            {
                                SensitivityNode sensitivityNode = null;
                                if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse == assignmentControl.RoleType) {
                                    sensitivityNode = assignmentControl.FindChild(MouseX.StaticTag) as SensitivityNode;
                                } else if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse2 == assignmentControl.RoleType) {
                                    sensitivityNode = assignmentControl.FindChild(MouseY.StaticTag) as SensitivityNode;
                                }
                                if (sensitivityNode != null) {
                                    // Creates an inplace slider over the painted one, with the
                                    // same 1 to 30 range used by PaintMouseAxisSensitivitySlider.
                                    // The click handler's work ends here, and OnDataChanged runs
                                    // when editing finishes.
                                    AxisSensitivitySlider slider = new AxisSensitivitySlider(parent, sliderRectangle, 1, 30, sensitivityNode, CellBackground);
                                    slider.InplaceFinished += new EventHandler<TorvavoEdit.Utils.InplaceEditFinishedEventArgs>(OnDataChanged);
                                }
                            } else if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Directional == assignmentControl.RoleType) {
                                Directional directional = assignmentControl.FindChild(Directional.StaticTag) as Directional;
                                if (directional != null) {
                                    // The directional slider uses a 1 to 60 range, matching
                                    // PaintDirectionalSensitivitySlider.
                                    DirectionalSensitivitySlider sliderD = new DirectionalSensitivitySlider(parent, sliderRectangle, 1, 60, directional, CellBackground);
                                    sliderD.InplaceFinished += new EventHandler<TorvavoEdit.Utils.InplaceEditFinishedEventArgs>(OnDataChanged);
                                }
                            }
                        }
                    }
                    break;

                case CellRegion.UpMenuButton:
                    DisplayDirectionMenu(parent, e.X, e.Y, UpRectangle(cellRectangle), true);
                    break;

                case CellRegion.UpName:
                    // Edits the name of the command already assigned to the Up row. When there is
                    // none, it opens command assignment for that row instead.
                    if (EditDirectionalCommandName(hitRectangle, true) == false) {
                        EditDirectionalData(UpRectangle(cellRectangle), true);
                    }
                    break;

                case CellRegion.UpData:
                    EditDirectionalData(hitRectangle, true);
                    break;

                case CellRegion.DownMenuButton:
                    DisplayDirectionMenu(parent, e.X, e.Y, DownRectangle(cellRectangle), false);
                    break;

                case CellRegion.DownName:
                    if (EditDirectionalCommandName(hitRectangle, false) == false) {
                        EditDirectionalData(DownRectangle(cellRectangle), false);
                    }
                    break;

                case CellRegion.DownData:
                    EditDirectionalData(hitRectangle, false);
                    break;

                case CellRegion.EditBandsButton:
                    ToolStripMenuItem item = new ToolStripMenuItem();    // This is a dummy item needed for the object var
                    m_editBandsClicked(item, new EventArgs());
                    break;
            }

            // Band editing checks CellControl's own role, so a cell whose role is NoRole does not
            // start it from here.
            if (token == (int)CellRegion.Data &&
                    PersistRole.EnumRoleType.Bands == CellControl.RoleType) {
                ControlAxis axisControl = CellControl as ControlAxis;
                Band band = TorvavoEdit.BandedEditor.BandFromY(
                        hitRectangle,
                        CellControl.FindChild(Bands.StaticTag) as Bands,
                        e.Y,
                        axisControl.Orientation);

                if (band != null) {
                    // The band's command may be missing or may not be a CommandAction. In both
                    // cases commandAction is null.
                    Command command = FindCommand(band.Command);
                    CommandAction commandAction = command as CommandAction;
                    Rectangle commandRectangle = EditBandRectangleFromY(
                            parent,
                            hitRectangle,
                            e.Y);

                    Rectangle singleBand = BandRectangleFromY(
                            parent,
                            hitRectangle,
                            e.Y);

                    // For a band taller than EditHeight, a click in its top EditHeight pixels
                    // edits the name and a click lower down edits the command. For example, with
                    // EditHeight 16 and a band starting at Y 100, a click at Y 110 edits the name
                    // and one at Y 120 edits the command. Bands too short to split edit both
                    // together.
                    EditFlags flags = EditFlags.None;
                    if (singleBand.Height > EditHeight) {
                        if (e.Y < (singleBand.Y + EditHeight)) {
                            flags = EditFlags.Name;
                        } else {
                            flags = EditFlags.Command;
                        }
                    } else {
                        flags = EditFlags.CommandAndName;
                    }
                    // Without an existing action there is no name to edit, so only command
                    // assignment is offered.
                    if (commandAction == null) {
                        flags = EditFlags.Command;
                    }
                    EditCommand(commandAction, commandRectangle, band, flags);
                }
            }
        }
        /// <summary>
        /// Repaints only the parts that change with hover state, through a GraphicsPage. It redraws
        /// directional rows, band data, the edit-bands button and the header menu button as needed,
        /// then finishes and disposes the page.
        /// </summary>
        public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot) {
            base.HotTrack(graphics, rectangle, token, hot);

            GraphicsPage page = new GraphicsPage(graphics, rectangle);

            // When the page cannot start painting, nothing is drawn and the page is neither
            // finished nor disposed.
            if (page.StartPaint() == false) return;
            
            ControlProgrammable assignmentControl = CellControl.RoleProgramming;
            CellRegion region = (CellRegion)token;
            bool paintMenuButton = true;

            rectangle.Height = Height - 1;
 
            if (assignmentControl == null) {
                assignmentControl = CellControl;
            }
            // Directional rows are always redrawn with the hot token, because each row draws its
            // own menu button. The header button is therefore left alone while the cursor is in a
            // row.
            if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Directional == assignmentControl.RoleType) {
                DrawDirections(page.graphics, page.rectangle, assignmentControl, token, hot);
                switch (region) {
                    case CellRegion.UpMenuButton:
                    case CellRegion.UpName:
                    case CellRegion.UpData:
                    case CellRegion.DownMenuButton:
                    case CellRegion.DownName:
                    case CellRegion.DownData:
                        paintMenuButton = false;
                        break;
                }
            }

            // Band data is only redrawn while the cursor is over the data or header name region.
            if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands == assignmentControl.RoleType &&
					(token == (int)CellRegion.Data ||
					 token == (int)CellRegion.Name)) {
                DrawBands(page.graphics, page.rectangle, assignmentControl, hot);
				if(ShouldDrawFallbackIcon(CellControl.RoleType))
				{
					DrawFallbackIcon(page.graphics, page.rectangle);
				}
            }
            // The edit-bands button only appears while the cell is hot. When the cell is not hot,
            // the button's area is filled over to erase it.
            if (!ShouldDrawFallbackIcon(CellControl.RoleType) &&
					BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands == assignmentControl.RoleType) 
			{
				if(hot)
				{
					PaintEditBandsButton(page.graphics, EditBandsButtonRectangle(page.rectangle), region == CellRegion.EditBandsButton);
				}
				else
				{
					FillRectangle(page.graphics, EditBandsButtonRectangle(page.rectangle));
				}
            }

			// When the cell is not hot, the button is drawn in its plain state. Only the
			// MenuButton region shows it pressed.
			if(paintMenuButton)
			{
				if(hot)
				{
					DrawMenuButton(page.graphics, MenuButtonRectangle(page.rectangle), CellBackground, hot && region == CellRegion.MenuButton, hot);
				}
				else
				{
					DrawMenuButton(page.graphics, MenuButtonRectangle(page.rectangle), CellBackground, false, false);
				}
			}

            // Finishing copies the page's drawing to the target graphics, so it must run before
            // Dispose.
            page.FinishPaint();
            page.Dispose();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Area below the header row where bands are drawn. With 4 rows and a height of 84,
        /// rowHeight = (84 - 4) / 4 = 20, so the result starts 20 pixels lower and is 64 high.
        /// </summary>
        private Rectangle BandsRectangle(Rectangle rectangle) {
            int rows = NCellUnitsHigh;
            int rowHeight = (rectangle.Height - rows) / rows;
            rectangle.Y += rowHeight;
            rectangle.Height -= rowHeight;
            return rectangle;
        }
        /// <summary>
        /// Centres a button sized to the localized Edit Bands text inside the header data area. The
        /// same rectangle is used for painting and for hit-testing.
        /// </summary>
        private Rectangle EditBandsButtonRectangle(Rectangle rectangle) {
            Size textSize = TextRenderer.MeasureText(Pr0fileEditorForms.Localize.EditBands, SystemFonts.DefaultFont);

            rectangle = AssignmentDataRectangle(rectangle);
            // Width is the text width plus EditHeight plus 4, and height is EditHeight plus 4.
            // With text 60 wide and EditHeight 16, the button is 80 by 20.
            textSize = new Size(textSize.Width + EditHeight + 2 + 2, EditHeight + 2 + 2);
            rectangle = new Rectangle(
                    new Point(
                            rectangle.X + (rectangle.Width - textSize.Width) / 2,
                            rectangle.Y + (rectangle.Height - textSize.Height) / 2),
                    textSize);

            return rectangle;
        }

        /// <summary>
        /// Second row of a directional cell: one CellHeight below the header plus a 1-pixel
        /// separator, one cell high. The right 6 pixels are left for the side strip.
        /// </summary>
        private static Rectangle UpRectangle(Rectangle rectangle) {
            int height = Grid.CellHeight;

            rectangle.Y += height + 1;
            rectangle.Height = height;
            rectangle.Width -= 6;

            return rectangle;
        }
        /// <summary>
        /// Row placed below the Up row, offset by half of the height left after the header. It
        /// keeps the same 6-pixel side strip as UpRectangle.
        /// </summary>
        private static Rectangle DownRectangle(Rectangle rectangle) {
            int height = Grid.CellHeight;
            // With a height of 62 and CellHeight 20, half = (62 - 22) / 2 = 20, so the row starts
            // at Y + 42, directly below the Up row at Y + 21 to Y + 41.
            int half = (rectangle.Height - (height + 2)) / 2;
            rectangle.Y += height + 1 + half + 1;
            rectangle.Height = height;
            rectangle.Width -= 6;

            return rectangle;
        }
        /// <summary>
        /// Slider area to the right of the localized Sensitivity label, with a 2-pixel margin on
        /// the right. It must match the offset applied in the Paint*SensitivitySlider methods, so
        /// that a click opens the inplace slider where it is drawn.
        /// </summary>
        private Rectangle MouseSliderRectangle(Rectangle rectangle) {
            int namePositionX = TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width;

            rectangle = AssignmentDataRectangle(rectangle);
            rectangle.X += namePositionX;
            rectangle.Width -= namePositionX + 2;
            return rectangle;
        }
		/// <summary>
		/// Paints the header row: the background, the "name = role" text, and for mouse or
		/// directional roles the sensitivity slider. The slider is hot only when the token is the
		/// Name region.
		/// </summary>
		private void DrawHeader(
				Graphics		graphics,
				Rectangle		rectangle,
				int				token,
				bool			hot)
		{
			CellRegion region = (CellRegion)token;
			
			graphics.FillRectangle(CellBackground, rectangle);
			ControlProgrammable assignmentControl = CellControl.RoleProgramming;
			if (assignmentControl == null) {
				assignmentControl = CellControl;
			}

			PaintAxisAssignment(graphics, rectangle, assignmentControl);

			switch(assignmentControl.RoleType)
			{
				case BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse:
				case BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse2:
					PaintMouseAxisSensitivitySlider(graphics, AssignmentDataRectangle(rectangle), assignmentControl, (region == CellRegion.Name) ? hot : false);
					break;

				case BraveRia.Schema.SD.PersistRole.EnumRoleType.Directional:
					PaintDirectionalSensitivitySlider(graphics, AssignmentDataRectangle(rectangle), assignmentControl, (region == CellRegion.Name) ? hot : false);
					break;

			}
		}
        /// <summary>
        /// Draws the template name, followed by " = " and the localized role label for the four
        /// labelled roles. Other roles, or a null control, show the name alone.
        /// </summary>
        private void PaintAxisAssignment(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl) {
            Rectangle descriptionRectangle = AssignmentDescriptionRectangle(rectangle);

            FillRectangle(graphics, descriptionRectangle);

            // The role label is appended only for the roles listed below. For example, a bands
            // axis whose template name is "Z" shows "Z = " followed by the localized Bands text.
            string name = TemplateName;
            if (assignmentControl != null) {
                switch (assignmentControl.RoleType) {
                    case BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands:
                        name += " = " + Pr0fileEditorForms.Localize.Bands;
                        break;
                    case BraveRia.Schema.SD.PersistRole.EnumRoleType.Directional:
                        name += " = " + Pr0fileEditorForms.Localize.DirectionalAxis;
                        break;
                    case BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse:
                        name += " = " + Pr0fileEditorForms.Localize.MouseX;
                        break;
                    case BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse2:
                        name += " = " + Pr0fileEditorForms.Localize.MouseY;
                        break;
                }
            }
            DrawString(graphics, descriptionRectangle, name);
        }
        /// <summary>
        /// Draws the label and the 1 to 30 slider only when the matching MouseX or MouseY child
        /// exists. Otherwise the data area stays as already filled.
        /// </summary>
        private void PaintMouseAxisSensitivitySlider(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl, bool hot) {
            SensitivityNode sensitivityNode = null;

            if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse == assignmentControl.RoleType) {
                sensitivityNode = assignmentControl.FindChild(MouseX.StaticTag) as MouseX;
            } else if (BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse2 == assignmentControl.RoleType) {
                sensitivityNode = assignmentControl.FindChild(MouseY.StaticTag) as MouseY;
            }
            if (sensitivityNode != null) {
                DrawString(graphics, rectangle, Pr0fileEditorForms.Localize.Sensitivity);
                int x = TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width;
                rectangle.X += x;
                rectangle.Width -= x + 2;
                // The stored sensitivity is cast to int for drawing. The range must stay in step
                // with the inplace slider created in Clicked.
                AxisSensitivitySlider.Draw(graphics, rectangle, 1, 30, (int)sensitivityNode.Sensitivity, hot, CellBackground);
            }
        }
        /// <summary>
        /// Directional counterpart of the mouse slider, with a 1 to 60 range. It is skipped when
        /// the control has no Directional child.
        /// </summary>
        private void PaintDirectionalSensitivitySlider(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl, bool hot) {
            Directional directional = assignmentControl.FindChild(Directional.StaticTag) as Directional;
            if (directional != null) {
                DrawString(graphics, rectangle, Pr0fileEditorForms.Localize.Sensitivity);
                int x = TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width;
                rectangle.X += x;
                rectangle.Width -= x + 2;
                DirectionalSensitivitySlider.Draw(graphics, rectangle, 1, 60, (int)directional.Sensitivity, hot, CellBackground);
            }
        }
        private static void PaintEditBandsButton(Graphics graphics, Rectangle rectangle, bool hot) {
            DrawButton(graphics, rectangle, Pr0fileEditorForms.Localize.EditBands, hot);
        }

        /// <summary>
        /// Full-paint overload: draws bands, the highlight and the side strip.
        /// </summary>
        private void DrawBands(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl, bool hot) {
            DrawBands(graphics, rectangle, assignmentControl, hot, false);
        }
        /// <summary>
        /// Paints the band data of an axis control. With JustBands true it skips the paint when the
        /// active band for the live value has not changed, and it leaves the highlight and side
        /// strip untouched. Without a Bands child it draws nothing at all.
        /// </summary>
        private void DrawBands(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl, bool hot, bool JustBands) {
            ControlAxis axisControl = assignmentControl as ControlAxis;
            Bands bands = assignmentControl.FindChild(Bands.StaticTag) as Bands;
            // No Bands child means nothing is drawn, not even the background.
            if (bands == null)
                return;

			if (axisControl != null) {
				// Clips to the cell so band drawing cannot spill into neighbours. The clip is
				// reset at the end of this branch.
				graphics.SetClip(rectangle);

                // Reserves the 6-pixel tick strip on the right. It is drawn separately below.
                rectangle.Width -= 6;
				int axisvalue = 0;
				
				// Starts with the first band, so that value stays active when no band's Value
				// reaches the live value.
				BraveRia.Schema.SD.Band activeband = bands.GetChild(0) as BraveRia.Schema.SD.Band;

				bool redraw = true;

				if(HidControl != null)
				{
				   // Converts the live HID value into a percentage. Value 128 with Max 255 gives
				   // 50.19, stored as 50.
				   axisvalue = (int)((float)HidControl.Value / HidControl.Max * 100);
				}
            
				// Band values are upper bounds in percent, so the first band whose Value is at
				// least the live value is the active one. With bands 33, 67 and 100 and a value of
				// 50, the 67 band is active.
				foreach (Band band in bands)
				{
					if(axisvalue <= band.Value)
					{
					   activeband = band;  
					   break;
					}
				}

				// Reference comparison against the band found on the previous call.
				if(bLastBand == activeband)
				{
				   redraw = false;
				}
				
		
				// A full repaint always draws. A bands-only repaint draws only when the active
				// band changed.
				if (redraw == true || JustBands == false)
				{
					// The live-value overload, using the cell's own CellHeight, is used only for
					// highlighted cells that have a HID control. Other cases use the grid's
					// CellHeight and pass no value.
					if(HidControl != null && Highlighted == true)
					{
						BandedEditor.DrawData(
								graphics,
								rectangle,
								CellHeight,
								CellBackground,
							    SystemColors.Control,
								CommandList,
								TemplateNodeControl,
								assignmentControl,
								bands,
								axisControl.Orientation,
								SystemBrushes.Window,
								SystemColors.Window,
                                false,
							    false,
								6,
								hot,
								(PersistRole.EnumRoleType.NoRole == CellControl.RoleType),
								axisvalue);
					}
					else
					{
						BandedEditor.DrawData(
								graphics,
								rectangle,
								Grid.CellHeight,
								CellBackground,
							    SystemColors.Control,
								CommandList,
								TemplateNodeControl,
								assignmentControl,
								bands,
								axisControl.Orientation,
								SystemBrushes.Window,
								SystemColors.Window,
                                false,
							    false,
								6,
								hot,
								(PersistRole.EnumRoleType.NoRole == CellControl.RoleType));
					}

                    // Highlights the header-height strip across the full width, including the 6
                    // pixels taken off earlier.
                    if (Highlighted && JustBands == false) {
                        HighlightRectangle(graphics, new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width + 6, CellHeight));
                    }
                }
				// Updated even when drawing was skipped, so the comparison always reflects the
				// latest value.
				bLastBand = activeband;

                // Moves to the 6-pixel strip to the right of the bands, below the header row.
                rectangle.X += rectangle.Width;
                rectangle.Width = 6;
                rectangle.Y += CellHeight;
                rectangle.Height -= CellHeight;

				// Bands-only repaints leave the side strip as it is.
				if (JustBands == false) {
					graphics.FillRectangle(CellBackground, rectangle);

					if (Highlighted) {
						HighlightRectangle(graphics, rectangle);
					}
				}
				
                // Removes the clip set above, so later painting in the same Graphics is not
                // limited to this cell.
                graphics.ResetClip();
            } else {
                graphics.FillRectangle(CellBackground, rectangle);
            }
        }

        /// <summary>
        /// Draws the Up and Down rows. Each row gets a separator line, a background, the name, the
        /// direction icon and the command, its command data, a menu button when the hot token falls
        /// in that row, and a 6-pixel side strip. The fallback icon is drawn last.
        /// </summary>
        private void DrawDirections(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl, int token, bool hot) {
            if (assignmentControl != null) {
                Directional directional = assignmentControl.FindChild(Directional.StaticTag) as Directional;
                CellRegion hotRegion = (CellRegion)token;

                if (directional != null) {
                    using (System.Drawing.Pen pen = new Pen(SystemBrushes.WindowFrame)) {
                        Rectangle directionRectangle = UpRectangle(rectangle);
                        // One-pixel separator just above the row, in the window-frame colour.
                        graphics.DrawLine(pen, directionRectangle.Left, directionRectangle.Top - 1, directionRectangle.Right, directionRectangle.Top - 1);
                        graphics.FillRectangle(TorvavoPaint.UIColors.CellBackground, directionRectangle);
                        DrawDirectionAssignment(graphics, AssignmentDescriptionRectangle(directionRectangle), directional.Up, CellBase.IncrementIcon);
                        DrawDirectionData(graphics, AssignmentDataRectangle(directionRectangle), directional.Up, ((hotRegion == CellRegion.UpData) ? hot : false));
                        // The row's menu button is drawn only while the hot token falls in that
                        // row. Otherwise it stays hidden.
                        if (hotRegion == CellRegion.UpMenuButton || hotRegion == CellRegion.UpName || hotRegion == CellRegion.UpData) {
                            DrawMenuButton(graphics, MenuButtonRectangle(directionRectangle), TorvavoPaint.UIColors.CellBackground, hot && (int)CellRegion.UpMenuButton == token, hot);
                        }
                        // Side strip to the right of the row. It is widened one pixel upward so it
                        // also covers the separator line.
                        directionRectangle.X += directionRectangle.Width;
                        directionRectangle.Width = 6;
                        directionRectangle.Height += 1;
                        directionRectangle.Y -= 1;
                        graphics.FillRectangle(CellBackground, directionRectangle);
                        

                        directionRectangle = DownRectangle(rectangle);
                        graphics.DrawLine(pen, directionRectangle.Left, directionRectangle.Top - 1, directionRectangle.Right, directionRectangle.Top - 1);
                        graphics.FillRectangle(TorvavoPaint.UIColors.CellBackground, directionRectangle);
                        DrawDirectionAssignment(graphics, AssignmentDescriptionRectangle(directionRectangle), directional.Down, CellBase.DecrementIcon);
                        DrawDirectionData(graphics, AssignmentDataRectangle(directionRectangle), directional.Down, ((hotRegion == CellRegion.DownData) ? hot : false));
                        if (hotRegion == CellRegion.DownMenuButton || hotRegion == CellRegion.DownName || hotRegion == CellRegion.DownData) {
                            DrawMenuButton(graphics, MenuButtonRectangle(directionRectangle), TorvavoPaint.UIColors.CellBackground, hot && hotRegion == CellRegion.DownMenuButton, hot);
                        }
                        directionRectangle.X += directionRectangle.Width;
                        directionRectangle.Width = 6;
                        directionRectangle.Height += 1;
                        directionRectangle.Y -= 1;
                        graphics.FillRectangle(CellBackground, directionRectangle);
                    }
                    // Restores the full cell height before drawing the fallback icon, because
                    // UpRectangle and DownRectangle only change local copies.
                    rectangle.Height = Height - 1;
					if(ShouldDrawFallbackIcon(CellControl.RoleType))
					{
						DrawFallbackIcon(graphics, rectangle);
					}
                }

            } else {
                // A null control gets only the background fill.
                graphics.FillRectangle(CellBackground, rectangle);
            }
        }
        /// <summary>
        /// Draws the action assigned to a direction inside a clip one pixel narrower than the row.
        /// The old clip is restored afterwards, even if drawing throws. When the row is not hot, a
        /// translucent blend is then laid over it.
        /// </summary>
        private void DrawDirectionData(Graphics graphics, Rectangle rectangle, Guid guid, bool hot) {
            Command command = FindCommand(guid);
            CommandAction commandAction = command as CommandAction;

            if (commandAction != null) {
                 Region oldClip = graphics.Clip;
                 // Clip width is taken one pixel narrower, then the drawing width is restored. The
                 // data is laid out at full width but cut off before the last pixel.
                 rectangle.Width = rectangle.Width - 1;
                 Region clipRegion = null;
                 try {
                
                     clipRegion = new Region(rectangle);
                     graphics.Clip = clipRegion;
                     rectangle.Width = rectangle.Width + 1;
                     TorvavoEdit.ActionCommandEditor.DrawData(
                             graphics, 
                             rectangle,
                             rectangle.Height,
                             commandAction,
                             SystemBrushes.Window);
                     
                 } finally {
                     // The old clip is only put back when a new region was actually installed.
                     if (clipRegion != null) {
                         graphics.Clip = oldClip;
                         clipRegion.Dispose();
                     }
                 }
            }

			// The heavier blend is used when the control is in fallback, and the lighter one
			// otherwise.
			if(hot == false)
			{
				graphics.FillRectangle(ControlRoleFallback ? 
						TorvavoPaint.UIColors.WindowBlendBrush :
						TorvavoPaint.UIColors.WindowBlendBrushLess,
						rectangle);
			}
			if(hot == false)
			{
				graphics.FillRectangle(TorvavoPaint.UIColors.WindowBlendBrushLess, rectangle);
			}
        }
        /// <summary>
        /// Lays out the row label left to right: the template name, the direction icon, then " =
        /// command" when a command is assigned.
        /// </summary>
        private void DrawDirectionAssignment(Graphics graphics, Rectangle rectangle, Guid guid, Icon posIcon) {
            graphics.FillRectangle(TorvavoPaint.UIColors.CellBackground, rectangle);

            string name = TemplateName;
            DrawString(graphics, rectangle, name);
            int namePositionX = TextRenderer.MeasureText(name, SystemFonts.DefaultFont).Width;
            // Moves past the measured name width so the icon follows the text directly.
            rectangle.Offset(namePositionX, 0);
            rectangle.Width -= namePositionX;
            DrawPositionIcon(graphics, rectangle, posIcon);
            rectangle.Offset(12, 0);
            rectangle.Width -= 12;
            // An empty Guid means no command is assigned, so the label ends after the icon.
            if (Guid.Empty != guid) {
                DrawCommandName(graphics, rectangle, guid);
            } 
        }
        /// <summary>
        /// Appends " = name" after the icon. It draws nothing when there is no command list or the
        /// Guid is not found. A command with an empty name shows only " = ".
        /// </summary>
        private void DrawCommandName(Graphics graphics, Rectangle rectangle, Guid guid) {
            if (CommandList != null) {
                Command command = FindCommand(guid);
                if (command != null) {
                    // The null check on the following line repeats the one above, so only the name
                    // test matters there.
                    string name = " = ";
                    if (command != null && string.IsNullOrEmpty(command.Name) == false) {
                        name += command.Name;
                    }
                    DrawString(graphics, rectangle, name);
                }
            }
        }
        /// <summary>
        /// Draws the icon at its natural size inside a 16 by 16 box at the rectangle's top-left.
        /// </summary>
        private static void DrawPositionIcon(Graphics graphics, Rectangle rectangle, Icon posIcon) {
            rectangle.Width = 16;
            rectangle.Height = 16;
            graphics.DrawIconUnstretched(posIcon, rectangle);
        }
        #endregion

        #region Menu Callbacks

        /// <summary>
        /// Builds and shows the role menu. The current role is shown checked and has no click
        /// handler, so picking it again does nothing. Fallback and the mouse roles are disabled
        /// when they would clash with another axis. Edit Bands is added under a separator when the
        /// role is Bands.
        /// </summary>
        private void DisplayAxisMenu(Control parent, int positionX, int positionY, Rectangle rect) {
                Parent = parent;

                // Moves the menu 10 pixels left of the click point.
                positionX -= 10;
				
				bool bUnprogrammed	= (CellControl.RoleType == BraveRia.Schema.SD.PersistRole.EnumRoleType.Unprogrammed);
				bool bFallback		= (CellControl.RoleType == BraveRia.Schema.SD.PersistRole.EnumRoleType.NoRole);
				bool bBands			= (CellControl.RoleType == BraveRia.Schema.SD.PersistRole.EnumRoleType.Bands);
                bool bMouse			= (BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse == CellControl.RoleType);
                bool bMouse2		= (BraveRia.Schema.SD.PersistRole.EnumRoleType.Mouse2 == CellControl.RoleType);

                Zalvazo.Menu.ColouredMenuStrip colouredMenu = new Zalvazo.Menu.ColouredMenuStrip();

                ToolStripMenuItem unprogrammed = new ToolStripMenuItem();
				unprogrammed.Text = Pr0fileEditorForms.Localize.Unprogrammed;
				// Each role item gets its click handler only when that role is not already active.
				// The same pattern repeats for every role below.
				if(bUnprogrammed)
				{
	                unprogrammed.CheckState = CheckState.Checked;
				}
				else
				{
					unprogrammed.Click += new EventHandler(OnMenuItemUnprogrammedClick);
				}

                ToolStripMenuItem fallback = new ToolStripMenuItem();
				fallback.Text = Pr0fileEditorForms.Localize.Fallback;
				if(bFallback)
				{
	                fallback.CheckState = CheckState.Checked;
				}
				else if(RoleFallbackWouldClashWithMiceAxis(CellControl))
				{
					// Fallback is shown greyed out instead of being offered when
					// RoleFallbackWouldClashWithMiceAxis reports a clash.
					fallback.Enabled = false;
				}
				else
				{
					fallback.Click += new EventHandler(OnMenuItemFallbackClick);
				}

                ToolStripMenuItem bands = new ToolStripMenuItem();
				bands.Text = Pr0fileEditorForms.Localize.Bands;
				if(bBands)
				{
	                bands.CheckState = CheckState.Checked;
				}
				else
				{
					// Reuses the stored delegate so that Bands_Click receives the menu item as
					// sender.
					bands.Click += m_bandsClicked;

                    // Adjust the height of the rectangle to be the correct size
                    // for a Banded control.
                    Rectangle refRect = rect;
                    PersistRole.EnumRoleType currentRole = CellControl.RoleType;

                    // The role is switched to Bands only around the Height read, then restored.
                    // The menu item carries a rectangle at least as tall as a banded cell without
                    // committing the role change.
                    CellControl.RoleType = PersistRole.EnumRoleType.Bands;
                    
                    if (rect.Height <= Height) {
                        refRect.Height = Height;
                    }
                    CellControl.RoleType = currentRole;
                    bands.Tag = refRect;	// To fix the problem we'll pass another rectangle in the tag of the menu item.
				}

                ToolStripMenuItem directional = new ToolStripMenuItem();
                directional.Text = Pr0fileEditorForms.Localize.DirectionalAxis;
                // Directional has no availability check, unlike the mouse roles.
                if (PersistRole.EnumRoleType.Directional == CellControl.RoleType) {
                    directional.CheckState = CheckState.Checked;
                } else {
                    directional.Click += m_directionalClick;
                }

                ToolStripMenuItem mouseX = new ToolStripMenuItem();
				mouseX.Text = Pr0fileEditorForms.Localize.MouseX;
				if(bMouse)
				{
	                mouseX.CheckState = CheckState.Checked;
				}
				else if(MouseXTaken)
				{
					// The mouse axis is disabled when another control already holds it, as
					// reported by MouseXTaken. The Y item below uses MouseYTaken the same way.
					mouseX.Enabled = false;
				}
				else
				{
					mouseX.Click += m_mouseX;
				}

                ToolStripMenuItem mouseY = new ToolStripMenuItem();
				mouseY.Text = Pr0fileEditorForms.Localize.MouseY;
				if(bMouse2)
				{
	                mouseY.CheckState = CheckState.Checked;
				}
				else if(MouseYTaken)
				{
					mouseY.Enabled = false;
				}
				else
				{
					mouseY.Click += m_mouseY;
				}

                colouredMenu.Items.AddRange(new ToolStripItem[] {
                    unprogrammed,
                    fallback,
                    bands,
                    directional,
                    mouseX,
                    mouseY });


                // Edit Bands is only offered once the role is already Bands.
                if (bBands) {
                    ToolStripMenuItem editBands = new ToolStripMenuItem();
                    editBands.Text = Pr0fileEditorForms.Localize.EditBands;
                    editBands.Click += m_editBandsClicked;

                    colouredMenu.Items.Add(new ToolStripSeparator());
                    colouredMenu.Items.Add(editBands);
                }
				// Shown at the adjusted position relative to parent.
				colouredMenu.Show(parent, positionX, positionY);
        }
        /// <summary>
        /// Uses CellControl's own Bands child and orientation. The fallback path in DisplayBandMenu
        /// calls the longer overload directly with the programming target's bands instead.
        /// </summary>
        private Rectangle EditBandRectangleFromY(Control parent, Rectangle hitRectangle, int y) {
            Bands bands = CellControl.FindChild(Bands.StaticTag) as Bands;
            ControlAxis axisControl = CellControl as ControlAxis;


            return EditBandRectangleFromY(parent, hitRectangle, y, bands, axisControl.Orientation);
        }
        /// <summary>
        /// Places a header-high editing box at the top edge of the clicked band, measured from the
        /// start of the band's value range. The box is clamped inside the band area and the
        /// parent's client height. It returns hitRectangle unchanged when no band is hit or parent
        /// is null.
        /// </summary>
        private Rectangle EditBandRectangleFromY(Control parent, Rectangle hitRectangle, int y, Bands bands, ControlAxis.EnumAxisOrientation Orientation) {
            Rectangle rectangle = hitRectangle;
			BraveRia.Schema.SD.Band band = TorvavoEdit.BandedEditor.BandFromY(
					hitRectangle, 
					bands, 
					y,
					Orientation);
            if (band != null && parent != null) {

                rectangle.Width -= 6;
                rectangle.Height = CellHeight;

                // Pixel height of the band area: all rows except the header, each CellHeight plus
                // a 1-pixel separator. With 4 rows and CellHeight 20 this is 63.
                int totalY = ((NCellUnitsHigh - 1) * (CellHeight+1));
                
				uint previousValue = 0;
				// previousValue ends as the Value of the band before the hit one, or 0 for the
				// first band. Bands are matched by Value, not by reference.
				for (int i = 0; i < bands.NChildren; i++) {
					BraveRia.Schema.SD.Band testBand = bands.GetChild(i) as BraveRia.Schema.SD.Band;
					if (testBand != null) {
						if (testBand.Value == band.Value) {
							break;
						}
						previousValue = testBand.Value;
					}
				}


				// For the 67 band after a 33 band, the top offset is ceil(63 × 33 / 100) = 21.
				// With DividerToRight the scale is flipped, so the offset is 63 − 21 = 42.
				if(Orientation == ControlAxis.EnumAxisOrientation.DividerToRight)
				{
					rectangle.Y += (totalY - ((int)Math.Ceiling(totalY * previousValue / 100f)));
				}
				else
				{
					rectangle.Y += (int)Math.Ceiling(totalY * previousValue / 100f);
				}
                // Two-pixel inset from the band's edge.
                rectangle.Y += 2;                  		

                int min = (hitRectangle.Y) + 2;
                int max = (hitRectangle.Y) + (totalY);

                // Clamps the box to between 2 pixels below the top and the bottom of the band
                // area, then keeps it inside the parent's client area. The last clamp wins.
                if (rectangle.Y < min) {					// Keep in view - top
                    rectangle.Y = min;
                }
                if (rectangle.Bottom > max) {				// Keep in view - bottom
                    rectangle.Y = max - rectangle.Height;
                }
                // Keeps the editor inside the parent's visible client area even when the band area
                // extends below it.
                if (rectangle.Y + rectangle.Height > parent.ClientSize.Height) {
                    rectangle.Y = parent.ClientSize.Height - rectangle.Height;
                }
            }
            return rectangle;
        }
        /// <summary>
        /// Returns the pixel extent of the clicked band: it spans the previous band's Value up to
        /// its own Value, scaled over the band area. The band is found in CellControl's Bands, but
        /// its neighbours are read from the programming target's Bands. When there is no match, no
        /// parent, or no programming axis, hitRectangle comes back unchanged.
        /// </summary>
        private Rectangle BandRectangleFromY(Control parent, Rectangle hitRectangle, int y) {
            uint minValue = 0;
            uint maxValue = 0;
            Rectangle rectangle = hitRectangle;
            // Unlike most members, this method does not fall back to CellControl. With no
            // programming target, bands stays null and the hit rectangle is returned as is.
            ControlProgrammable control = CellControl.RoleProgramming;
            ControlAxis axisControl = control as ControlAxis;
            Band band = TorvavoEdit.BandedEditor.BandFromY(hitRectangle, CellControl.FindChild(Bands.StaticTag) as Bands, y, ((ControlAxis)CellControl).Orientation);
            Bands bands = null;

            if (axisControl != null) {
                bands = control.FindChild(Bands.StaticTag) as Bands;
            }
            if (band != null && parent != null && bands != null) {
                // Neighbours are matched by reference. If the hit band is not in this list,
                // maxValue stays 0 and minValue ends at the last band's Value.
                foreach (Band bandCheck in bands) {
                    if (bandCheck == band) {
                        maxValue = bandCheck.Value;
                        break;
                    }
                    minValue = bandCheck.Value;
                }

                rectangle.Width -= 6;
                int totalY = ((NCellUnitsHigh - 1) * (CellHeight+1));
				// For the 67 band after 33 with totalY 63, top-down layout starts at ceil(63 × 33
				// / 100) = 21. DividerToRight starts at 63 − ceil(42.21) = 20.
				if(axisControl.Orientation == ControlAxis.EnumAxisOrientation.DividerToRight)
				{
					rectangle.Y += (totalY - ((int)Math.Ceiling(totalY * maxValue / 100f)));
				}
				else
				{
					rectangle.Y += (int)Math.Ceiling(totalY * minValue / 100f);
				}
                // Height for that same band: ceil(63 × 34 / 100) = 22.
                rectangle.Height = (int)Math.Ceiling(totalY * (maxValue-minValue) / 100f);
            }
            return rectangle;
        }
        /// <summary>
        /// Opens the context menu for the band under y. In the NoRole state, the band, bands list
        /// and editing rectangle come from the programming target, and a template menu is built.
        /// Otherwise the cell's own band is used.
        /// </summary>
        private void DisplayBandMenu(Control parent, int x, int y, Rectangle hitRectangle) {
            Parent = parent;
            Bands bands = CellControl.FindChild(Bands.StaticTag) as Bands;
            Bands templateBands = null;
            Band templateBand = null;
            ControlAxis axisControl = CellControl as ControlAxis;
            BandData = BandedEditor.BandFromY(hitRectangle, bands, y, axisControl.Orientation);
            Guid command = (BandData == null) ? Guid.Empty : BandData.Command;
            // A band with no command in a Bands-role cell gets the fallback form of the standard
            // menu.
            bool isFallback = (PersistRole.EnumRoleType.Bands == CellControl.RoleType && Guid.Empty == command);

            Zalvazo.Menu.ColouredMenuStrip menu = null;
            Rectangle rect = Rectangle.Empty;
            // Reads the role from the axis cast of CellControl. It is not null-checked here, and
            // Orientation was already read from it above.
            if (axisControl.RoleType == PersistRole.EnumRoleType.NoRole) {
                ControlProgrammable programmable = CellControl.RoleProgramming;
                if (programmable != null) {
                    bands = programmable.FindChild(Bands.StaticTag) as Bands;
                    axisControl = programmable as ControlAxis;
                    if (axisControl != null) {
                        rect = EditBandRectangleFromY(parent, hitRectangle, y, bands, axisControl.Orientation);
                        templateBands = bands;
                        templateBand = BandedEditor.BandFromY(hitRectangle, bands, y, axisControl.Orientation);
                    }
                }
            } else {
                rect = EditBandRectangleFromY(parent, hitRectangle, y);
            }

            // The two constructors carry different context. Template bands pass the whole list
            // plus the matched band. The normal case passes only BandData.
            MenuItemEventArgs e = ( templateBands == null ? new MenuItemEventArgs(BandData, rect) : new MenuItemEventArgs(templateBands, templateBand, rect));
			if(templateBands==null)
			{
				menu = GetStandardMenu(menu, command, e, isFallback, BandData);
			}
			else
			{
				menu = GetStandardMenu(menu, command, e, isFallback, templateBand, templateBands);
			}
                
            if (menu != null) {
                menu.Show(parent, x, y);
            }
        }


        /// <summary>
        /// Opens the standard command menu for the Up or Down row. If the control has no
        /// Directional child yet, one is created first, so just opening this menu adds the node.
        /// </summary>
        private void DisplayDirectionMenu(Control parent, int x, int y, Rectangle cellRectangle, bool increment) {
            Parent = parent;
            Directional directional = CellControl.FindChild(Directional.StaticTag) as Directional;
            Direction direction = (increment) ? Direction.Up : Direction.Down;
            // The Directional node is created without setting Sensitivity, unlike
            // Directional_Click and EditDirectionalData, which set it to 29.
            if (directional == null) {
                directional = Directional.CreateNode(CellControl);
            }
            Guid editGuid = (increment) ? directional.Up : directional.Down;
            // An unassigned direction, shown by an empty Guid, gets the fallback form of the menu.
            bool isFallback = (Guid.Empty == editGuid);
            MenuItemEventArgs e = new MenuItemEventArgs(directional, direction, cellRectangle);
            ColouredMenuStrip menu = null;

            if (increment) {

				menu = GetStandardMenu(menu, editGuid, e, isFallback, directional, Direction.Up);
            } else {
				menu = GetStandardMenu(menu, editGuid, e, isFallback, directional, Direction.Down);
            }

            if (menu != null) {
                menu.Show(parent, x, y);
            }
        }

        /// <summary>
        /// In the NoRole state, the cell takes the role of its fallback end point before the base
        /// handler assigns the command.
        /// </summary>
        private void OnAssignCommandClick(object sender, EventArgs e) {
            if (CellControl.RoleType == PersistRole.EnumRoleType.NoRole) {
                // If we are in fallback we need to transfer to the bands as the programming role, and change the bands roll.
                CellControl.RoleType = CellControl.RoleFallbackEndPoint.RoleType;
            }
            // Call the base class function as well
            base.OnAssignCommandClick(sender, e);
        }

        /// <summary>
        /// Switches to the Bands role. A control without bands first gets three saved default bands
        /// at 33, 67 and 100 percent. The change is then reported, the parent repainted, and a
        /// scroll to this cell broadcast.
        /// </summary>
        private void Bands_Click(object sender, EventArgs e) {
            Bands bands = CellControl.FindChild(Bands.StaticTag) as Bands;

            // Existing bands are kept as they are, so returning to Bands restores the previous
            // layout.
            if (bands == null) {
                bands = Bands.CreateNode(CellControl);
				bands.Save = true;
                Band band = Band.CreateNode(bands);
                band.Value = 33;
				band.Save = true;

                band = Band.CreateNode(bands);
                band.Value = 67;
				band.Save = true;

                band = Band.CreateNode(bands);
                band.Value = 100;
				band.Save = true;
            }
            // The role is set after the Bands node exists, so a repaint triggered by the
            // notification finds bands to draw.
            CellControl.RoleType = PersistRole.EnumRoleType.Bands;
            Notifications.CallDataChanged(CellControl);
            Parent.Invalidate();
			// The cell grows to 4 rows, so a scroll-to-control request keeps it in view.
			ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
        }

        /// <summary>
        /// Switches to the Directional role, creating the Directional node with sensitivity 29 when
        /// it is missing, then reports, repaints and scrolls like Bands_Click.
        /// </summary>
        private void Directional_Click(object sender, EventArgs e) {
            Directional directional = CellControl.FindChild(Directional.StaticTag) as Directional;
            if (directional == null) {
                directional = Directional.CreateNode(CellControl);
                // 29 lies inside the 1 to 60 range of the directional slider.
                directional.Sensitivity = 29;
            }
            CellControl.RoleType = PersistRole.EnumRoleType.Directional;
            Notifications.CallDataChanged(CellControl);
            Parent.Invalidate();
			ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
        }

        /// <summary>
        /// Switches to the Mouse2 role, shown as Mouse Y. The MouseY node is created when missing,
        /// and its sensitivity starts midway between its Min and Max.
        /// </summary>
        private void MouseY_Click(object sender, EventArgs e) {
            // Here the role is set before the node lookup. The Bands and Directional handlers do
            // the reverse.
            CellControl.RoleType = PersistRole.EnumRoleType.Mouse2;
            MouseY mouseY = CellControl.FindChild(MouseY.StaticTag) as MouseY;
            if (mouseY == null) {
                mouseY = MouseY.CreateNode(CellControl);
                // Midpoint with the fraction dropped: for Min 1 and Max 30, (30 − 1) / 2 = 14.5,
                // cast to 14, plus 1 gives 15.
                mouseY.Sensitivity = (uint)((float)(mouseY.Max - mouseY.Min) / 2) + mouseY.Min;
            }
            // The notification names the MouseY node rather than the control, unlike the Bands and
            // Directional handlers.
            Notifications.CallDataChanged(mouseY);
            Parent.Invalidate();
        }

        /// <summary>
        /// Same as MouseY_Click, but for the Mouse role and its MouseX node.
        /// </summary>
        private void MouseX_Click(object sender, EventArgs e) {
            CellControl.RoleType = PersistRole.EnumRoleType.Mouse;
            MouseX mouseX = CellControl.FindChild(MouseX.StaticTag) as MouseX;
            if (mouseX == null) {
                mouseX = MouseX.CreateNode(CellControl);
                mouseX.Sensitivity = (uint)((float)(mouseX.Max - mouseX.Min) / 2) + mouseX.Min;
            }
            Notifications.CallDataChanged(mouseX);
            Parent.Invalidate();
        }
        
		/// <summary>
		/// Opens the inplace band editor over the whole control rectangle. It works on a clone of
		/// the Bands node, so the live bands change only through the editor's own commit. Any open
		/// inplace edit is closed before this one is registered.
		/// </summary>
		private void EditBands_Click(object sender, EventArgs e) {
            CellBase.ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
            Rectangle controlRectangle = ControlRectangle;
            // Shrinks the rectangle by one pixel on the right and bottom so the editor stays
            // inside the cell's border.
            controlRectangle = new Rectangle(controlRectangle.X, ControlRectangle.Y, ControlRectangle.Width - 1, ControlRectangle.Height - 1);

            ControlAxis axis = CellControl as ControlAxis;
            InplaceBandEditor bandEditor = new InplaceBandEditor(Notifications);
            if (axis != null) {
                bandEditor.Orientation = axis.Orientation;
            }

            Bands bands = CellControl.FindChild(Bands.StaticTag) as Bands;

            if (bands != null) {
                // A clone is handed over, so cancelling the editor leaves the control's bands
                // untouched. With no Bands node, the editor gets no list.
                bandEditor.Bands = bands.Clone(null) as Bands;
            }
			bandEditor.EditedControl = CellControl;
			
			// Only one inplace editor is active at a time. Close(false) ends the current one
			// before the new one is registered.
			InplaceEditManager.Instance.Close(false);
			InplaceEditManager.Instance.Register(bandEditor);
			// Kept hidden while it is added and configured, then shown once location, size and
			// data are set.
			bandEditor.Visible = false;
			Parent.Controls.Add(bandEditor);

			bandEditor.LeftTicks = false;
            bandEditor.TickWidth = 6;

			bandEditor.TemplateControl = TemplateNodeControl;
            bandEditor.CellHeight = Grid.CellHeight;
            bandEditor.BackColor = UIColors.CellHeaderColor;

			bandEditor.Location = controlRectangle.Location;
            bandEditor.Size = controlRectangle.Size;
            bandEditor.Commandlist = CommandList;
			bandEditor.Visible = true;
        }
        /// <summary>
        /// Opens name editing for the command already assigned to the Up or Down row, on that row
        /// of the control rectangle with the original hit width. Returns true only when such a
        /// command exists, and returns false when there is no Directional node, no command list or
        /// no command.
        /// </summary>
        private bool EditDirectionalCommandName(Rectangle hitRectangle, bool up) {
            int width = hitRectangle.Width;
            hitRectangle = ScrollCellIntoView(hitRectangle);
            // The row rectangle is rebuilt from ControlRectangle, then the width is put back to
            // the hit rectangle's width before editing.
            hitRectangle = up ? UpRectangle(ControlRectangle) : DownRectangle(ControlRectangle);
            hitRectangle.Width -= 6;

            ControlProgrammable control = CellControl.RoleProgramming;
            if (control == null) {
                control = CellControl;
            }
            Directional directional = control.FindChild(Directional.StaticTag) as Directional;
            if (directional != null && CommandList != null) {
                Command command = FindCommand(up ? directional.Up : directional.Down);
                if (command != null) {
                    // Restores the original width of the clicked region so the editor covers the
                    // same span as the click target.
                    hitRectangle.Width = width;
                    EditCommand(command as CommandAction, hitRectangle, directional, (up) ? Direction.Up : Direction.Down, EditFlags.Name);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens command assignment for the Up or Down row. It first creates the Directional node
        /// (with sensitivity 29) if missing and switches the cell to the Directional role, so
        /// clicking a row commits that role even before a command is chosen.
        /// </summary>
        private void EditDirectionalData(Rectangle hitRectangle, bool up) {
            int width = hitRectangle.Width;
            hitRectangle = ScrollCellIntoView(hitRectangle);
            hitRectangle = up ? UpRectangle(ControlRectangle) : DownRectangle(ControlRectangle);
            hitRectangle.Width -= 6;

            Directional directional = CellControl.FindChild(Directional.StaticTag) as Directional;
            // Same default as Directional_Click, kept inside the 1 to 60 slider range.
            if (directional == null) {
                directional = Directional.CreateNode(CellControl);
                directional.Sensitivity = 29;
            }
            // The role change happens here, before EditCommand runs, whatever the editor's
            // outcome.
            CellControl.RoleType = PersistRole.EnumRoleType.Directional;

            Command command = null;
            if (CommandList != null) {
                Guid guid = (up) ? directional.Up : directional.Down;
                if (guid != Guid.Empty) {
                    command = FindCommand(guid);
                }
            }
            // A null commandAction is passed when nothing is assigned or the command is not an
            // action, and the editor then starts empty.
            hitRectangle.Width = width;
            CommandAction commandAction = command as CommandAction;
            EditCommand(commandAction, hitRectangle, directional, (up) ? Direction.Up : Direction.Down, EditFlags.Command);
        }
        #endregion

		/// <summary>
		/// Registers the grid whose per-axis height NCellUnitsHigh also consults, so this cell can
		/// grow to match its neighbours.
		/// </summary>
		internal void SetExternalHeightReference(Grid grid)
        {
            m_grid = grid;
        }

        /// <summary>
        /// Handlers created once in the constructor and attached to menu items each time a menu is
        /// built.
        /// </summary>
        private EventHandler m_bandsClicked;
        private EventHandler m_directionalClick;
        private EventHandler m_mouseY;
        private EventHandler m_mouseX;
        private EventHandler m_editBandsClicked;
        /// <summary>
        /// Grid consulted by NCellUnitsHigh. It stays null until SetExternalHeightReference is
        /// called.
        /// </summary>
        private Grid m_grid;

        /// <summary>
        /// Region tokens passed as ints through IHitTestCells and decoded again in Clicked and
        /// HotTrack. Values must stay stable between hit-testing and click handling. All (0) is
        /// also the token PaintHot passes to DrawHeader.
        /// </summary>
        private enum CellRegion {
            All = 0,
            MenuButton = 1,
            Name = 2,
            UpMenuButton = 4,
            UpName = 5,
            UpData = 6,
            DownMenuButton = 7,
            DownName = 8,
            DownData = 9,
            EditBandsButton = 10,
            Data = 11,
        }
    }
}
