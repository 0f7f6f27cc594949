namespace com.RP.gui
{
	using javax.microedition.lcdui;
	using javax.microedition.lcdui.game;

	public class messagebox
	{
		public int boxLeft;
		public int boxTop;
		public int boxW;
		public int boxH;
		private int cW;
		private int cH;

		private string daText;

		private int borderH;
		private int borderV;

		System.Collections.Generic.List<string> rows = new System.Collections.Generic.List<string>();
		System.Collections.Generic.List<string> words = new System.Collections.Generic.List<string>();

		private int numWords;
		private int numLines;
		private int maxlines;
		private int numpages;
		private int curPage;
		private bool hide;
		public bool in_out;
		private uint outcolor;
		private uint incolor;
		private uint backcolor;
		private uint shadcolor;
		private uint textcolor;
		private uint textshadow;
		private font boxFont;
		private int arcW;
		private int arcH;
		private int style;
		private bool interline;
		private bool scroll;
		private bool shadows;
		private bool boxshadow;
		private bool rounded;
		private bool nopop;

		private int boxshadow_dist;
		private int textshadow_dist;

		private static long startTime;
		private static long timer;

		public static int MB_INTERLINE = 0x8000;
		public static int MB_SCROLL = 0x4000;
		public static int MB_SHADOWS = 0x2000;
		public static int MB_ROUNDED = 0x1000;
		public static int MB_BOXSHADOW = 0x0100;
		public static int MB_BUTTONMODE = 0x0200;
		public static int MB_MAXIMIZED = 0x0400;
		public static int MB_NOBOX = 0x0800;
		public static int MB_NOPOP = 0x10;

		private static bool buttonmode = false;
		private static bool maximized = false;
		private static bool nobox = false;
		private static Sprite corniceup;
		private static Sprite cornicedown;
		private static Sprite sym;

		public messagebox(string Text, int left, int top, int boxw, int boxh, int borderw, int borderh, font f, int style)
		{
			if (corniceup == null) corniceup = new Sprite(Image.createImage("box_up"), 16, 21);
			if (cornicedown == null) cornicedown = new Sprite(Image.createImage("box_dwn"), 16, 10);
			if (sym == null) sym = new Sprite(Image.createImage("xboxControllerSymbols"), 28, 25);

			boxshadow_dist = 4;
			textshadow_dist = 2;
			// The width is rounded down to a whole number of corniceup tiles so the top and bottom
			// border sprites fit exactly. Example: boxw 100 with 16-pixel tiles becomes 96.
			int tileCount = boxw / corniceup.getWidth();
			boxw = tileCount * corniceup.getWidth();
			boxFont = f;
			boxLeft = left;
			boxTop = top;
			cW = 0;
			cH = 0;
			boxW = boxw;
			boxH = boxh;
			daText = Text;
			borderH = borderw + 3;
			borderV = borderh + 3;
			curPage = 0;
			arcW = 14;
			arcH = 10;
			interline = false;
			scroll = false;
			shadows = false;
			boxshadow = false;
			rounded = false;
			buttonmode = false;
			maximized = false;
			nobox = false;
			nopop = false;

			this.style = style;
			if ((style & MB_INTERLINE) > 0) interline = true;
			if ((style & MB_SCROLL) > 0) scroll = true;
			if ((style & MB_SHADOWS) > 0) shadows = true;
			if ((style & MB_ROUNDED) > 0) rounded = true;
			if ((style & MB_BOXSHADOW) > 0) boxshadow = true;
			if ((style & MB_BUTTONMODE) > 0) buttonmode = true;
			if ((style & MB_MAXIMIZED) > 0) maximized = true;
			if ((style & MB_NOBOX) > 0) nobox = true;
			if ((style & MB_NOPOP) > 0) nopop = true;
			if (corniceup != null) boxshadow = false;

			if (maximized)
			{
				cW = boxW;
				cH = boxH;
			}
			// Usable lines are the inner height divided by the font height, minus one spare row; a
			// zero result is raised to one so the page arithmetic never divides by zero. Example:
			// boxH 100, borderV 8, font height 12 gives 84 / 12 - 1 = 6 lines.
			maxlines = ((boxH - (borderV * 2)) / boxFont.getHeight()) - 1;
			if (maxlines == 0) maxlines++;
			compose(Text);
			if (!scroll)
			{
				// In page mode a partial last page counts as a page: 13 lines at 6 per page gives
				// 3 pages.
				numpages = numLines / maxlines;
				if ((numLines % maxlines) > 0) numpages += 1;
			}
			else
			{
				// In scroll mode each page is a one-line offset, so 13 lines with 6 visible give 8
				// positions; fewer lines than fit still give one.
				numpages = numLines + 1 - maxlines;
				if (numpages <= 0) numpages = 1;
			}

			textcolor = 0xFFFFFFFF;
			textshadow = 0x888888AA;
			shadcolor = 0xBB444444;
			backcolor = 0xCC000000;
			incolor = 0xBB00BBFF;
			outcolor = 0x00000000;
			in_out = true;
			hide = false;
			timer = 0;
			startTime = 0;
		}

		public bool getStatus()
		{
			return in_out;
		}

		public void nextPage()
		{
			curPage += 1;
			if (curPage >= numpages)
			{
				curPage = numpages - 1;
				if (buttonmode)
				{
					Close();
				}
			}
		}

		public void prevPage()
		{
			curPage -= 1;
			if (curPage <= 0) curPage = 0;
		}

		public void setVisibility(bool hide)
		{
			in_out = hide;
			if (in_out) this.hide = false;
		}

		private string clearstring(string s, bool keepcodes)
		{
			string result = "";
			for (int i = 0; i < s.Length; i++)
			{
				// Without keepcodes a "^:" centring code drops two characters and any other "^x"
				// code drops three. A '^' as the last character reads past the end of the string.
				if (((s.ToCharArray())[i] == '^') && (!keepcodes))
				{
					if ((s.ToCharArray())[i + 1] == ':') i += 1;
					else i += 2;
				}
				else if ((s.ToCharArray())[i] != '#') result = result + (s.ToCharArray())[i];
			}

			return result;
		}

		private void trimTosize(string t, int index)
		{
			int width = 0;
			int orig_index = index;
			string piece = "";
			int dots = boxFont.charWidth('.') * 3;
			// Three dots' width is reserved so a trimmed word can take an ellipsis.
			int fixed_boxW = boxW - (borderH * 2) - dots;

			for (int i = 0; i < t.Length; i++)
			{
				if (t.ToCharArray()[i] != '^')
				{
					width += boxFont.charWidth(t.ToCharArray()[i]);
					piece = piece + t.ToCharArray()[i];
				}
				else
				{
					for (; t.ToCharArray()[i] != ':'; i++) piece = piece + t.ToCharArray()[i];
				}
				if (width >= fixed_boxW)
				{
					if (index == orig_index) words[orig_index] = piece;
					else words.Insert(orig_index, piece);
					orig_index++;
				}
			}
		}

		private void compose(string Text)
		{
			words.Clear();
			int found = 0;
			int prev = 0;
			string chunk;
			do
			{
				try
				{
					found = Text.IndexOf(" ", prev);
				}
				catch (System.Exception)
				{
					found = -1;
				}

				// Each word keeps its trailing space, so joining the words back together restores
				// the original spacing.
				if (found != -1) chunk = Text.Substring(prev, found - prev + 1);
				else chunk = Text.Substring(prev);
				int found1 = 0;
				int prev1 = 0;
				do
				{
					try
					{
						// A word is split again after every '#', and the '#' stays on the piece
						// before it, so the piece can be recognised as ending a line.
						found1 = chunk.IndexOf("#", prev1);
					}
					catch (System.Exception)
					{
						found1 = -1;
					}
					if (found1 != -1) words.Add(chunk.Substring(prev1, found1 - prev1 + 1));
					else words.Add(chunk.Substring(prev1));
					prev1 = found1 + 1;
				} while (found1 != -1);
				prev = found + 1;
			} while (found != -1);

			numWords = words.Count;

			string row = "";
			string plainRow = "";
			int fixed_boxW = boxW - (borderH * 2);

			// now put it back together
			for (int i = 0; i < words.Count; i++)
			{
				string word = words[i];
				string wordWithCodes = clearstring(word, true);
				string plainWord = clearstring(word, false);

				// Line width is measured on the text with codes stripped, so colour and icon codes
				// take no space. The row itself keeps the codes for paint to read.
				if ((boxFont.stringWidth(plainRow) + boxFont.stringWidth(plainWord))
					>= fixed_boxW)
				{
					rows.Add(row);
					if (interline) rows.Add("");
					row = "";
					plainRow = "";
				}

				row += wordWithCodes;
				plainRow += plainWord;

				if (word.IndexOf("#", 0) != -1)
				{
					rows.Add(row);
					if (interline) rows.Add("");
					row = "";
					plainRow = "";
				}

			}

			// A final partial row is kept; an empty remainder adds no row.
			if (row.Length > 0) rows.Add(row);

			numLines = rows.Count;
		}

		public void setBoxColors(int outer, int inner, int background,
			int shadow, int texcolor, int texshadow)
		{
			shadcolor = (uint)shadow;
			backcolor = (uint)background;
			incolor = (uint)inner;
			outcolor = (uint)outer;
			textcolor = (uint)texcolor;
			textshadow = (uint)texshadow;
		}

		public void setTimeout(int seconds)
		{
			timer = seconds * 1000;
			startTime = java.lang.system.currentTimeMillis();
		}

		private void handleTimer()
		{
			if (timer <= 0) return;
			if ((java.lang.system.currentTimeMillis() - startTime) >= timer)
			{
				timer = 0;
				Close();
			}
		}

		private int curDotNum;
		private System.Text.StringBuilder portion = new System.Text.StringBuilder();
		private char[] ca;

		public bool paint(Graphics g)
		{
			// Once the close animation has finished, nothing is drawn and paint keeps reporting
			// that it is done.
			if (hide) return true;

			handleTimer();

			if (!nobox)
			{
				if (nopop)
				{
					cW = boxW;
					cH = boxH;
				}

				if (boxshadow)
				{
					g.setColor(shadcolor);
					if (rounded) g.fillRoundRect(boxLeft + boxshadow_dist,
						boxTop + boxshadow_dist, cW, cH, arcW, arcH);
					else g.fillRect(boxLeft + boxshadow_dist,
						boxTop + boxshadow_dist, cW, cH);
				}
				g.setColor(backcolor);
				if (rounded) g.fillRoundRect(boxLeft, boxTop, cW, cH, arcW, arcH);
				else g.fillRect(boxLeft, boxTop, cW, cH);
				g.setColor(outcolor);
				if (rounded) g.drawRoundRect(boxLeft, boxTop, cW, cH, arcW, arcH);
				else g.drawRect(boxLeft, boxTop, cW, cH);
				g.setColor(incolor);
				if (rounded) g.drawRoundRect(boxLeft + 1, boxTop + 1, cW - 2, cH - 2, arcW, arcH);
				else g.drawRect(boxLeft + 1, boxTop + 1, cW - 2, cH - 2);

				// Computed before the null check below, so corniceup must be loaded at this point.
				int corn = cW / corniceup.getWidth() - 2;
				if (corniceup != null)
				{
					corniceup.setPosition(boxLeft, boxTop - corniceup.getHeight() + 1);
					corniceup.setFrame(0);
					corniceup.paint(g);
					for (int i = 0; i < corn; i++)
					{
						corniceup.setPosition(boxLeft + ((i + 1) * corniceup.getWidth()),
							boxTop - corniceup.getHeight() + 1);
						corniceup.setFrame(1);
						corniceup.paint(g);
					}
					corniceup.setPosition(boxLeft + ((corn + 1) * corniceup.getWidth()),
						boxTop - corniceup.getHeight() + 1);
					corniceup.setFrame(2);
					corniceup.paint(g);
				}
				if (cornicedown != null)
				{
					cornicedown.setPosition(boxLeft, boxTop + cH - 1);
					cornicedown.setFrame(0);
					cornicedown.paint(g);
					for (int i = 0; i < corn; i++)
					{
						cornicedown.setPosition(boxLeft + ((i + 1) * corniceup.getWidth()),
							boxTop + cH - 1);
						cornicedown.setFrame(1);
						cornicedown.paint(g);
					}
					cornicedown.setPosition(boxLeft + ((corn + 1) * corniceup.getWidth()),
						boxTop + cH - 1);
					cornicedown.setFrame(2);
					cornicedown.paint(g);
				}

				if (!nopop)
				{
					// When opening, the box grows by half the remaining gap each frame. It snaps
					// to full size once within 4 pixels, and paint returns false until the
					// animation ends, so no text is drawn while it moves.
					if (in_out && (boxW - 4) > cW && (boxH - 4) > cH)
					{
						cW += (boxW - cW) / 2;
						cH += (boxH - cH) / 2;
						return false;
					}
					else if (in_out && cW != boxW && cH != boxH)
					{
						cW = boxW;
						cH = boxH;
						return false;
					}

					// When closing, the box halves each frame until it is 8 pixels or smaller,
					// then sets hide; only then does paint return true.
					if (!in_out && cW > 8 && cH > 8)
					{
						cW -= cW / 2;
						cH -= cH / 2;
						return false;
					}
					else if (!in_out)
					{
						hide = true;
						return true;
					}
				}
			}

			int maxLines = numLines;
			if (maxLines > maxlines) maxLines = maxlines;

			int height = boxFont.getHeight();

			int orig_i = 0;
			if (!scroll)
			{
				orig_i = curPage * maxlines;
			}
			else
			{
				orig_i = curPage;
			}

			int numtotlines = rows.Count;
			int line_len = 0;

			string text;
			for (int i = 0; i < maxLines; i++)
			{
				if ((orig_i + i) >= numtotlines) break;

				portion.Remove(0, portion.Length);

				int center = 0;
				text = rows[orig_i + i];

				uint current_col = textcolor;
				int symtype = -1; // xbox
				line_len = 0;

				int textlen = text.Length;
				ca = text.ToCharArray();

				bool print = false;
				for (int j = 0; j < textlen; j++)
				{
					char c = ca[j];

					// A final space, or a comma second from the end, flushes the pending text so
					// the characters before it are not lost.
					if (j == (textlen - 1) && c == ' ') print = true; // avoid lost specs
					else if (j == (textlen - 2) && c == ',') print = true; // avoid lost specs
					else if (j == (textlen - 1)) print = true;


					if (c == ' ')
					{
						// A space always resets the colour to the default, so a colour code lasts
						// only up to the next space. The text drawn so far is flushed first so it
						// keeps its colour; the reset follows the flush below.
						if (current_col != textcolor) print = true;
					} // reset color at blank space
					else if (c == '^')
					{
							// The pending text is drawn in its own colour before a code changes it.
							boxFont.drawstring(g, portion.ToString(), boxLeft + borderH + line_len + center, boxTop + borderV + (height * i));
							line_len += boxFont.stringWidth(portion.ToString());
							portion.Remove(0, portion.Length);
							c = ca[j + 1];
							if (c == 'a') current_col = 0xD07700;
							else if (c == 'b') current_col = 0x008888;
							else if (c == 'c') current_col = 0x008800;
							else if (c == '0') symtype = 0;
							else if (c == '1') symtype = 1;
							else if (c == '2') symtype = 2;
							else if (c == '3') symtype = 3;
						else if (c == ':')
						{
							center = ((boxW - boxFont.stringWidth(clearstring(text, false))) >> 1) - borderH;
							// The j-- makes up for the extra index skip, since the ':' code is
							// only two characters long while the other codes are three.
							j--;
						}
						print = true;
						// Skips the '^', the code letter and the character after it.
						j += 2;
						continue;
					} // change color
					g.setColor(current_col);
	                // An icon code first draws the pending text, then the 28-pixel icon frame, and
	                // moves the pen past both.
	                if (symtype > -1)
	                {
						string print_temp = portion.ToString();
						boxFont.drawstring(g, print_temp,
	                            boxLeft + borderH + line_len + center, boxTop + borderV + (height * i));
						line_len += boxFont.stringWidth(print_temp);
						portion.Remove(0, portion.Length);
						print = false;
						sym.setFrame(symtype);
						sym.setPosition(boxLeft + borderH + line_len + center,
							boxTop + borderV + (height * i));
						sym.paint(g);
						line_len += sym.getWidth();
						symtype = -1;
	                    continue;
	                }
					portion.Append(c);
					if (print)
	                {
						string print_temp = portion.ToString();
						boxFont.drawstring(g, print_temp,
	                            boxLeft + borderH + line_len + center, boxTop + borderV + (height * i));
						line_len += boxFont.stringWidth(print_temp);
						portion.Remove(0, portion.Length);
						print = false;
	                }
					if (c == ' ') current_col = textcolor;
				}
			}

			if (numpages > 1)
			{
				if (!buttonmode)
				{
					g.setColor(0xFF000000);
					g.fillRect(boxLeft + boxW - borderH * 2, boxTop + borderV, borderH * 2, boxH - (borderV * 2));
					// The scrollbar thumb height is the track height divided evenly among the
					// pages.
					int thumbHeight = (boxH - (borderV * 2)) / numpages;
					g.setColor(0xFFFF00FF);
					g.fillRect(boxLeft + boxW - borderH * 2 + 1, boxTop + borderV + (curPage * thumbHeight) + 1, borderH * 2 - 2, thumbHeight);
				}
				else
				{
					if ((orig_i + maxLines) < numLines)
					{
						int dw = boxFont.charWidth('.');
						// In button mode, dots appear one at a time, a new one every four frames,
						// as a "more" hint while later lines remain.
						for (int i = 0; i < curDotNum; i++)
						{
							g.setColor(0xFFFFFFFF);
							boxFont.drawstring(g, ".",
                                boxLeft + borderH + line_len + (i / 4) * dw, boxTop + borderV + (height * (maxLines - 1)));
						}
					}
				}
			}

			// During the last 11 frames of each 41-frame cycle the button icon flashes at the
			// bottom centre.
			if (curDotNum >= 30)
			{
				sym.setFrame(1);
				sym.setPosition(boxLeft + (boxW / 2) - borderH - (sym.getWidth() / 2),
					boxTop + boxH - borderH - boxFont.getHeight());
				sym.paint(g);
			}

			curDotNum += 1;
			if (curDotNum > 40) curDotNum = 0;
			return false;
		}

		public void userinput(int kB)
		{
			// While a timeout is running, input is ignored; the box closes only when its timer
			// runs out.
			if (timer > 0) return;
			if (kB == GameCanvas.FIRE)
			{
				// Confirm on the last page closes the box; on any other page it moves to the next
				// page.
				if (curPage >= (numpages - 1)) Close();
				else nextPage();
				THISGAME.gamecanvas.resetKeybuff();
			}
			else if (kB == GameCanvas.UP)
			{
				prevPage();
				THISGAME.gamecanvas.resetKeybuff();
			}
			else if (kB == GameCanvas.DOWN)
			{
				nextPage();
				THISGAME.gamecanvas.resetKeybuff();
			}
		}

		public void Close()
		{
			in_out = false;
		}
	}
}
