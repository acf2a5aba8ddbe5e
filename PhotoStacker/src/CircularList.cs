/*
 * Keeps an ordered list of widgets and a cursor that Next and Previous move one step at a time,
 * wrapping at either end. Current reads the cursor without moving it.
 */
using System;
using System.Collections.Generic;

namespace Dordebex.PhotoStacker.PhotoStackerGUI
{
    class CircularList
   {
         // default constructor to initialise the list.
      public CircularList() {} 

      public void AddRange(List<Widget> widgets)
      {
          m_widgets.AddRange(widgets);
      }

      public Widget Current()
      {
            int index = currentIndex;
            if(index < 0)
                index = m_widgets.Count -1;
            if(index > m_widgets.Count - 1)
               index = 0;

         return m_widgets[index];
      }

      public Widget Next()
      {
            if(currentIndex == m_widgets.Count)
               currentIndex = 0;
            if(currentIndex == -1)
               currentIndex = m_widgets.Count -1;

         // Returns the widget at the cursor, then advances the cursor. With three widgets and a
         // fresh cursor of -1, the cursor wraps to 2, so the first Next returns the last widget,
         // then the first, then the second.
         return m_widgets[currentIndex++];
      }

      public Widget Previous()
      {
          if (currentIndex == -1)
               currentIndex = m_widgets.Count -1;
          if (currentIndex == m_widgets.Count)
               currentIndex = 0;

         return m_widgets[currentIndex--];      
      }

      public void Reset()
      {
            currentIndex = 0;
      }

      public void Set(int index)
      {
         currentIndex = index;

      }

      private List<Widget> m_widgets = new List<Widget>();

      private int currentIndex = -1;   
   
}
}
